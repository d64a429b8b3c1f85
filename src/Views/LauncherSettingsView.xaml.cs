/*
 * Code-behind with no logic beyond loading its XAML markup via InitializeComponent.
 */
using System.Windows.Controls;

namespace launcher.Views
{
    public partial class LauncherSettingsView : UserControl
    {
        public LauncherSettingsView()
        {
            InitializeComponent();
        }
    }
}
