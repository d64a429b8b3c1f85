/*
 * Pairs a menu entry's Name with the ICommand that runs it.
 */
using System.Windows.Input;

namespace launcher.Models
{
    public class ContextMenuModel
    {
        public string Name { get; set; }
        public ICommand Action { get; set; }
    }
}
