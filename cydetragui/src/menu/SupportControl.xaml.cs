/*
 * Support panel: a link to the maker's support and the system details (as on the Info panel)
 * that can be copied for a support request.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using core.system;

namespace cydetra.gui.menu
{
    public partial class SupportControl : UserControl
    {
        public SupportControl()
        {
            InitializeComponent();
            contactLink.NavigateUri = ProductInfo.braraLioURL;
        }

        private void onContactLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }
    }
}
