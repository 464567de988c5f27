/*
 * Loads the markup that stacks five radio items, one per analysis view; the constructor does
 * nothing beyond InitializeComponent.
 */
using cydetra.gui.menu;
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.analysis
{
    /// <summary>
    /// Interaction logic for AnalysisOverlayControl.xaml
    /// </summary>
    public partial class AnalysisOverlayControl : UserControl
    {
        public AnalysisOverlayControl()
        {
            InitializeComponent();
        }
    }
}
