/*
 * Placeholder panel shown for the menu entries that have no panel of their own yet (Dashboard,
 * Users, Search).
 */
using System.Windows.Controls;

namespace cydetra.gui.menu
{
    public partial class UnusedControl : UserControl
    {
        public UnusedControl()
        {
            InitializeComponent();
        }
    }
}
