using System;

namespace launcher.Messages
{
    public enum MessageType
    {
        Message,
        Warning,
        Error,
        Confirmation,
        Fatal
    }

    /// <summary>
    /// A message box to show. OnYes and OnNo are only used by Confirmation, and either may be null.
    /// </summary>
    public class ModalMessage
    {
        public MessageType Type { get; }
        public string Title { get; }
        public string Text { get; }
        public Action OnYes { get; }
        public Action OnNo { get; }

        public ModalMessage(MessageType type, string title, string text, Action onYes = null, Action onNo = null)
        {
            Type = type;
            Title = title;
            Text = text;
            OnYes = onYes;
            OnNo = onNo;
        }
    }
}
