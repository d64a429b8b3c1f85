/*
 * Backs the launcher settings modal with just a back command, which sends a close request through
 * the default messenger.
 */
using launcher.Commands;
using launcher.Messages;
using PropertyChanged;

namespace launcher.ViewModels
{
    /// <summary>
    /// This attribute weaves change notification in at build time, so plain auto-properties raise
    /// PropertyChanged without hand-written setters.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class LauncherSettingsViewModel
    {
        public RelayCommand BackCommand { get; set; }

        public LauncherSettingsViewModel()
        {
            BackCommand = new RelayCommand((o) => {
                Messenger.Default.Send(ModalCommands.Close);
            }, null);
        }

    }
}
