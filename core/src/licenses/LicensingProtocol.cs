/*
 * Defines an abstract protocol for a licensing server with three async operations: activate and
 * deactivate by username and password, and check a local LicenseData. Each operation resolves to a
 * LicenseStatus. The nested status classes are the possible results, and each constructor fills
 * the same three properties: a message format, its parameters and the license. Only Activated and
 * ActivatedWithInfo carry a license, while Deactivated and Failure set it to null.
 * PROTOCOL_TIMEOUT is a 30-second span that subclasses can read.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using gfx;

namespace core.licenses {
/// <summary>
/// This class represents the protocol used to communicate with the licensing server
/// </summary>
public abstract class LicensingProtocol {
    // the timeout value for licensing operations
    protected static readonly TimeSpan PROTOCOL_TIMEOUT = TimeSpan.FromSeconds(30);

        // IMPLEMENTATIONS

        /// <summary>The method to activate the license</summary>
        public abstract Task<LicenseStatus> activateAsyc(string username, string password);
        /// <summary>The method to deactivate the license</summary>
        public abstract Task<LicenseStatus> deactivateAsync(string username, string password);
        /// <summary>The method to check the status of the license</summary>
        public abstract Task<LicenseStatus> checkAsync(LicenseData localLicense);

        // RESULTS

        public abstract class LicenseStatus : EventArgs {
            public string formattedMessage {
                get;
                protected set;
            }
            public object[] messageParameters {
                get;
                protected set;
            }
            /// <summary>
            /// Negates StringUtils.isNullOrWhiteSpace on formattedMessage only, so parameters
            /// without a message still give false.
            /// </summary>
            public bool hasMessage {
                get {
                    return !StringUtils.isNullOrWhiteSpace(formattedMessage);
                }
            }
            public LicenseData license {
                get;
                protected set;
            }
            /// <summary>
            /// The protected constructor and protected setters mean that only subclasses create
            /// statuses and fill their properties.
            /// </summary>
            protected LicenseStatus() {
            }
        }

        public class Activated : LicenseStatus {
            public Activated(LicenseData license) {
                // A plain activation clears both message fields, so hasMessage is false for it.
                formattedMessage = null;
                messageParameters = null;
                this.license = license;
            }
        }

        public class ActivatedWithInfo : LicenseStatus {
            /// <summary>
            /// With params, a call that passes only message and license gets an empty parameters
            /// array, not null.
            /// </summary>
            public ActivatedWithInfo(string message, LicenseData license, params object[] messageParameters) {
                formattedMessage = message;
                this.messageParameters = messageParameters;
                this.license = license;
            }
        }

        public class Deactivated : LicenseStatus {
            public Deactivated(string message, params object[] messageParameters) {
                formattedMessage = message;
                this.messageParameters = messageParameters;
                // The license is null here and in Failure, so callers must check it before use.
                license = null;
            }
        }

        public class Failure : LicenseStatus {
            public Failure(string message, params object[] messageParameters) {
                formattedMessage = message;
                this.messageParameters = messageParameters;
                license = null;
            }
        }
    }
}
