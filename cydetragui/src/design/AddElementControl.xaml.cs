/*
 * Backs a panel of six menu items, one per element kind; all its content comes from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using cydetra.gui.menu;

namespace cydetra.gui.design
{
    /// <summary>
    /// Interaction logic for AddElementControl.xaml
    /// </summary>
    public partial class AddElementControl : UserControl
    {
        public AddElementControl()
        {
            // Creates the items and sets the named fields, which stay null until this runs.
            InitializeComponent();
        }
    }
}
