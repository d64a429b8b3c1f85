namespace launcher.Messages
{
    /// <summary>
    /// Asks the modal host to show the view of this view model over the launcher.
    /// </summary>
    public class ModalViewMessage
    {
        public object ViewModel { get; }

        public ModalViewMessage(object viewModel)
        {
            ViewModel = viewModel;
        }
    }
}
