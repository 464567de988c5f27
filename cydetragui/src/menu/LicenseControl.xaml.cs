/*
 * Licence panel: shows the state of the active licence (holder, validity and verification dates,
 * and the message of the last licence status) and activates with user name and password or
 * deactivates through the engine's licensing. The buttons are off while the licensing is talking
 * to the server, and come back with the next status.
 */
using System.Windows;
using System.Windows.Controls;
using core.engine;
using core.licenses;
using cydetra.localization;
using static core.licenses.LicensingProtocol;

namespace cydetra.gui.menu
{
    public partial class LicenseControl : UserControl
    {
        public LicenseControl()
        {
            InitializeComponent();
            ApplicationEngine.instance.licensing.licenseChanged += onLicenseStatusChanged;
            ApplicationEngine.instance.licensing.synchronizing += onSynchronizing;
            showLicense(ApplicationEngine.instance.activeLicense);
        }

        private void onSynchronizing(object sender, bool synchronizing)
        {
            activateButton.IsEnabled = !synchronizing;
            deactivateButton.IsEnabled = !synchronizing;
        }

        private void onLicenseStatusChanged(object sender, LicenseStatus status)
        {
            showLicense(status.license);
            if (status.hasMessage)
            {
                Tr.bind(statusMessageLabel, ContentControl.ContentProperty, status.formattedMessage, status.messageParameters);
            }
            else
            {
                clearLabel(statusMessageLabel);
            }
            onSynchronizing(this, false);
        }

        private void showLicense(LicenseData license)
        {
            bool activated = license != null;
            Tr.bind(activationLabel, ContentControl.ContentProperty, activated ? "Software is activated." : "Software is not activated.");
            licenseHolderLabel.Content = activated ? license.licenseHolder : string.Empty;
            if (activated)
            {
                if (license.validUntil.HasValue)
                    Tr.bind(validUntilLabel, ContentControl.ContentProperty, "License is valid until {0:d}.", license.validUntil.Value);
                else
                    Tr.bind(validUntilLabel, ContentControl.ContentProperty, "License valid indefinitely.");
                Tr.bind(verifiedOnLabel, ContentControl.ContentProperty, "License verified on {0:d}.", license.lastOnlineVerification);
                Tr.bind(verifiedUntilLabel, ContentControl.ContentProperty, "License needs re-verification at last until {0:d}.", license.verifiedUntil);
            }
            else
            {
                clearLabel(validUntilLabel);
                clearLabel(verifiedOnLabel);
                clearLabel(verifiedUntilLabel);
            }
            userNameBox.IsEnabled = !activated;
            passwordBox.IsEnabled = !activated;
        }

        private static void clearLabel(Label label)
        {
            System.Windows.Data.BindingOperations.ClearBinding(label, ContentControl.ContentProperty);
            label.Content = string.Empty;
        }

        private async void onActivateButtonClick(object sender, RoutedEventArgs e)
        {
            // With an active licence, activating verifies it online again.
            LicenseData activeLicense = ApplicationEngine.instance.activeLicense;
            if (activeLicense != null)
                await ApplicationEngine.instance.licensing.activateAsync(null, null, activeLicense);
            else
                await ApplicationEngine.instance.licensing.activateAsync(userNameBox.Text, passwordBox.Password, null);
            passwordBox.Clear();
        }

        private async void onDeactivateButtonClick(object sender, RoutedEventArgs e)
        {
            await ApplicationEngine.instance.licensing.deactivateAsync(ApplicationEngine.instance.activeLicense);
        }
    }
}
