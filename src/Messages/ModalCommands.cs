/*
 * Sent through Messenger to MainView, which hides the modal view on receiving it.
 */
namespace launcher.Messages
{
    public enum ModalCommands
    {
        Close
    }
}
