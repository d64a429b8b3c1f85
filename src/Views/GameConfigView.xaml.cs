/*
 * Code-behind that only loads this control's XAML markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace launcher.Views
{
    public partial class GameConfigView : UserControl
    {
        public GameConfigView()
        {
            InitializeComponent();
        }
    }
}
