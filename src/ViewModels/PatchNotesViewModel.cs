using System.Xml;
using launcher.Commands;
using launcher.Messages;
using PropertyChanged;

namespace launcher.ViewModels
{
    /// <summary>
    /// One item of a game's RSS feed, shown by PatchNotesView.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class PatchNotesViewModel
    {
        public RelayCommand BackCommand { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The item's description, which holds the notes as HTML.
        /// </summary>
        public string Content { get; set; }

        public PatchNotesViewModel(XmlNode item)
        {
            Title = item.SelectSingleNode("title")?.InnerText;
            Content = item.SelectSingleNode("description")?.InnerText;

            BackCommand = new RelayCommand((o) => {
                Messenger.Default.Send(ModalCommands.Close);
            }, null);
        }
    }
}
