/*
 * Holds an empty grid and has no behaviour of its own.
 */
using System.Windows.Controls;

namespace cydetra.gui.presentation
{
    public partial class AddControl : UserControl
    {
        public AddControl()
        {
            InitializeComponent();
        }
    }
}
