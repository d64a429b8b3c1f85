/*
 * Holds the game being configured and a back command that asks the modal to close by sending a
 * message on the default messenger.
 */
using launcher.Commands;
using launcher.Messages;
using launcher.Models;
using System.ComponentModel;

namespace launcher.ViewModels
{
    public class GameConfigViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public RelayCommand BackCommand { get; set; }
        public GameModel ConfigurationGame { get; set; }

        public GameConfigViewModel(GameModel Game)
        {
            ConfigurationGame = Game;

            BackCommand = new RelayCommand((o) => {
                // Closing is left to whatever subscribes to the messenger; this view model keeps
                // no reference to the modal itself.
                Messenger.Default.Send(ModalCommands.Close);
            }, null);
        }
    }
}
