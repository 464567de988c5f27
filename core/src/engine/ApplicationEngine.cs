/*
 * Holds the single shared application state: the current notification text, the project list and
 * the active license. The private constructor points the licensing protocol at the configured
 * license server, builds the license validator from the license file path, and subscribes to its
 * license changes. Each reported status replaces the active license. The active license is read
 * and written under a lock, and setting the notification text raises an event.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using core.input;
using core.licenses;
using static core.licenses.LicensingProtocol;
using core.project;
using Settings = core.settings;
using core.settings;
using core.util;

namespace core.engine
{
    /// <summary>
    /// This class provides access and control over all resources and data.<br/>
    /// </summary>
    public class ApplicationEngine
    {
        /// <summary>
        /// Created eagerly when the class is first used; the private constructor leaves this as the
        /// only instance.
        /// </summary>
        public static ApplicationEngine instance = new ApplicationEngine();
        public event EventHandler<string>? NotificationChangedEvent;
        private string currentNotification_;
        private object activeLicenseLock;
        private LicenseData? activeLicense_;
        private ProjectList projectList_;
        public LicenseValidationVerification licensing;

        private ApplicationEngine()
        {
            // The static server address is assigned before the protocol object is constructed on
            // the next line.
            LicensingProtocolRev2.server = GlobalSettings.appSettings.licenseServer;
            licensing = new(new LicensingProtocolRev2(), Settings.Default.LicenseFilePath);
            licensing.licenseChanged += (object? sender, LicenseStatus e) =>
            {
                // Only the four listed status kinds are accepted; any other kind fails the
                // assertion, and otherwise the status's license replaces the active one.
                if (!(e is Activated || e is ActivatedWithInfo || e is Deactivated || e is Failure)) Assert.fail("Invalid state");
                activeLicense = e.license;
            };
            activeLicenseLock = new object();
            currentNotification_ = string.Empty;
            projectList_ = new ProjectList();
        }

        public string currentNotification
        {
            get { return currentNotification_; }
            set
            {
                currentNotification_ = value;
                // Raised on every assignment, even when the text is unchanged, with the new text
                // as the argument.
                NotificationChangedEvent?.Invoke(this, currentNotification_);
            }
        }

        public ProjectList projectList
        {
            get { return projectList_; }
            set
            {
                // A null assignment is replaced with a new empty list, so the getter never returns
                // null.
                projectList_ = value ?? new();
            }
        }

        public LicenseData? activeLicense
        {
            get
            {
                lock (activeLicenseLock)
                {
                    return activeLicense_;
                }
            }
            private set
            {
                lock (activeLicenseLock)
                {
                    activeLicense_ = value;
                }
            }
        }

        /// <returns>True if there is a valid license present locally.</returns>
        public bool isLicensed() => activeLicense_ != null;
    }
}
