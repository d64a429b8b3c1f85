/*
 * The launcher's main window registers three Messenger handlers, then sets its data context. One
 * handler puts a view model into the modal host and shows it. One hides and empties the host. One
 * shows a message box. ShowMessage picks the buttons and icon from the MessageType, runs the yes
 * or no callback for confirmations, and shuts the application down after a fatal message.
 */
using launcher.Messages;
using launcher.ViewModels;
using System.Windows;

namespace launcher.Views
{
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();

            // The handlers are registered before the view model is created, so the messages that
            // its constructor sends are shown.
            Messenger.Default.Register<ModalViewMessage>(m =>
            {
                ModalContent.Content = m.ViewModel;
                ModalHost.Visibility = Visibility.Visible;
            });
            // Any ModalCommands value closes the host, and clearing Content lets go of the view
            // model it showed.
            Messenger.Default.Register<ModalCommands>(c =>
            {
                ModalHost.Visibility = Visibility.Collapsed;
                ModalContent.Content = null;
            });
            Messenger.Default.Register<ModalMessage>(ShowMessage);

            DataContext = new LauncherViewModel();
        }

        private static void ShowMessage(ModalMessage message)
        {
            switch (message.Type)
            {
                case MessageType.Confirmation:
                    // Any result other than Yes runs OnNo.
                    if (MessageBox.Show(message.Text, message.Title, MessageBoxButton.YesNo,
                            MessageBoxImage.Question) == MessageBoxResult.Yes)
                        message.OnYes?.Invoke();
                    else
                        message.OnNo?.Invoke();
                    break;
                case MessageType.Fatal:
                    // The launcher can't go on without its catalogue, so it closes once this is read.
                    MessageBox.Show(message.Text, message.Title, MessageBoxButton.OK, MessageBoxImage.Stop);
                    Application.Current.Shutdown();
                    break;
                // Message, and any type not listed, gets the information icon; Warning and Error
                // get their own.
                default:
                    MessageBox.Show(message.Text, message.Title, MessageBoxButton.OK,
                        message.Type == MessageType.Warning ? MessageBoxImage.Warning :
                        message.Type == MessageType.Error ? MessageBoxImage.Error : MessageBoxImage.Information);
                    break;
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click sends a new LauncherSettingsViewModel to the modal host handler
            // registered above.
            Messenger.Default.Send(new ModalViewMessage(new LauncherSettingsViewModel()));
        }
    }
}
