/*
 * Shows a patch note's HTML in an embedded browser: once the view loads, the view model's Content
 * string is rendered, then the browser is shown and its body restyled with dark background and
 * white Segoe UI text.
 */
using launcher.ViewModels;
using System.Windows.Controls;
using System.Windows.Navigation;
using mshtml;

namespace launcher.Views
{
    public partial class PatchNotesView
    {
        public PatchNotesView()
        {
            InitializeComponent();
            // Hooked up before any navigation, so the first load already gets the styling.
            PatchNotesBrowser.LoadCompleted += PatchNotesBrowser_LoadCompleted;
            // The DataContext holds the feed item once the view is loaded.
            Loaded += (s, e) => PatchNotesBrowser.NavigateToString(((PatchNotesViewModel) DataContext).Content);
        }

        private void PatchNotesBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            ((WebBrowser) sender).Visibility = System.Windows.Visibility.Visible;
            // Used as dynamic, so the body and style calls below bind at run time.
            dynamic doc = ((WebBrowser) sender).Document as HTMLDocument;
            var body = doc.GetElementsByTagName("body")[0];
            body.style.setAttribute("background-color", "#171b23");
            body.style.setAttribute("font-family", "Segoe UI");
            body.style.setAttribute("font-size", "12px");
            body.style.setAttribute("color", "White");
        }
    }
}
