/*
 * Search panel: created with the other panels, but the Search entry shows the placeholder panel,
 * so it has no content yet.
 */
using System.Windows.Controls;

namespace cydetra.gui.menu
{
    public partial class SearchControl : UserControl
    {
        public SearchControl()
        {
            InitializeComponent();
        }
    }
}
