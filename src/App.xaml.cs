using System.Windows;

namespace launcher
{
    public partial class App : Application
    {
        protected override void OnExit(ExitEventArgs e)
        {
            // User settings, such as CloseOnLaunch, are saved once, when the launcher exits.
            launcher.Properties.Settings.Default.Save();
            base.OnExit(e);
        }
    }
}
