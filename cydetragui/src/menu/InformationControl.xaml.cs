using System;
using System.Windows;
using System.Windows.Controls;
using cydetra.localization;
using core.util;
using core.system;

namespace cydetra.gui.menu {
    public partial class InformationControl {
        /// <summary>
        /// These are static readonly, so each Tx.t lookup runs once per process, not once per
        /// control.
        /// </summary>
        private static readonly string UserLabelText = core.util.Tx.t["User: {0}"];
        private static readonly string OperationSystemLabelText = core.util.Tx.t["Operation system: {0}"];
        private static readonly string MachineLabelText = core.util.Tx.t["Machine: {0}"];
        private static readonly string SoftwareVersionLabelText = core.util.Tx.t["Software version: {0}"];

        public InformationControl() {
            InitializeComponent();
            SystemUtil.SystemProperties systemProperties = SystemUtil.getSystemProperties();
            // The version parts are joined with dots, so major 10, minor 0 and build 19045 give
            // "Name (10.0.19045)".
            Tr.bind(OperationSystemLabel, ContentControl.ContentProperty, OperationSystemLabelText, string.Format("{0} ({1}.{2}.{3})", systemProperties.ProductName, systemProperties.CurrentMajorVersionNumber, systemProperties.CurrentMinorVersionNumber, systemProperties.CurrentBuildNumber));
            Tr.bind(UserLabel, ContentControl.ContentProperty, UserLabelText, systemProperties.UserName);
            Tr.bind(MachineLabel, ContentControl.ContentProperty, MachineLabelText, systemProperties.MachineName);
            Tr.bind(SoftwareVersionLabel, ContentControl.ContentProperty, SoftwareVersionLabelText, ProductInfo.versionStr);
            CopyrightLabel.Content = ProductInfo.copyRight;
        }

        private void onCopyToClipboardButtonClick(object sender, RoutedEventArgs e) {
            SystemUtil.SystemProperties systemProperties = SystemUtil.getSystemProperties();
            Clipboard.SetText(
                string.Format("Operation system: {1} ({2}.{3}.{4}){0}", Environment.NewLine, systemProperties.ProductName, systemProperties.CurrentMajorVersionNumber, systemProperties.CurrentMinorVersionNumber, systemProperties.CurrentBuildNumber) +
                string.Format("User: {1}{0}", Environment.NewLine, systemProperties.UserName) +
                string.Format("Machine: {1}{0}", Environment.NewLine, systemProperties.MachineName) +
                string.Format("Software version: {1}{0}", Environment.NewLine, ProductInfo.versionStr) +
                ProductInfo.copyRight);
        }
    }
}
