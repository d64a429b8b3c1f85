/*
 * Code-behind for the launcher control that opens the options button's context menu on a normal
 * click instead of a right click.
 */
using launcher.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace launcher.Views
{
    public partial class Launcher : UserControl
    {
        public Launcher()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The placement target is set before opening so the menu is anchored to the clicked
            // button; a sender that is not a Button gives null.
            OptionsButton.ContextMenu.PlacementTarget = sender as Button;
            OptionsButton.ContextMenu.Visibility = Visibility.Visible;
            OptionsButton.ContextMenu.IsOpen = true;
        }
    }
}
