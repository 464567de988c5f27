/*
 * Stores a licence record as strings that are each encrypted with Keys.EncryptionKey inside a
 * private serializable container, and decrypts them again on every property read. The public
 * constructors encrypt their arguments together with the current time, the product revision and
 * version, and the CPU ID. serialize writes a schema version number and then the container with
 * BinaryFormatter, encrypts the whole buffer and hands it to LicenseFileUtil. deserialize reverses
 * these steps, limits the allowed types with a binder and chooses a reader by the version number.
 * Both methods log failures instead of throwing: serialize returns, and deserialize returns null.
 */
using System;
using core.diagnostics;
using core.system;
using core.util;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.CompilerServices;
using System.IO;
using core.exceptions;

namespace core.licenses
{
    public class LicenseData
    {
        /// <summary>
        /// Every field of this container holds ciphertext produced by bnh; only the properties
        /// above turn it back into plain values.
        /// </summary>
        private LicenseDataSerializableContainer bnf;

        public string username => bng(bnf.username);
        public string password => bng(bnf.password);
        /// <summary>
        /// bng passes a missing field through as null, so the result depends on what
        /// parseDateOptional makes of null or of an unparseable date.
        /// </summary>
        public DateTime? validUntil => bng(bnf.validUntil).parseDateOptional();
        /// <summary>
        /// Value throws InvalidOperationException whenever parseDateOptional yields null, so this
        /// property and verifiedUntil expect a date to have been stored.
        /// </summary>
        public DateTime lastOnlineVerification => bng(bnf.lastVerification).parseDateOptional().Value;
        public DateTime verifiedUntil => bng(bnf.verificationPeriod).parseDateOptional().Value;
        public int licensedRevision => bng(bnf.licensedRevision).parseInt();
        public string licensedVersion => bng(bnf.licensedVersion);
        public string hardwareID => bng(bnf.hardwareID);
        public int licenseID => bng(bnf.licenseID).parseInt();
        public string licenseHolder => bng(bnf.licenseHolder);
        public string address => bng(bnf.address);

        /// <summary>
        /// Leaves every field null; deserialize uses it and then replaces bnf with the container it
        /// has read.
        /// </summary>
        private LicenseData()
        {
            bnf = new LicenseDataSerializableContainer();
        }

        /// <summary>A licence the server has confirmed again: the account of the previous one with the server's new terms.</summary>
        public LicenseData(LicenseData previous, DateTime? validUntil, DateTime verifiedUntil, int maxAccounts, string productKey, string requestId)
            : this(previous.username, previous.password, validUntil, verifiedUntil, maxAccounts, productKey, requestId)
        {
        }

        /// <summary>A licence the server has just granted to this machine; verified now, to be verified again until <paramref name="verifiedUntil"/>.</summary>
        public LicenseData(string username, string password, DateTime? validUntil, DateTime verifiedUntil, int maxAccounts, string productKey, string requestId)
            : this()
        {
            bnf.username = bnh(username);
            bnf.password = bnh(password);
            bnf.validUntil = bnh(FormatUtil.formatDateOptional(validUntil));
            // Stamped with the local time when the object is built, so the constructor that copies
            // a previous licence also records a new verification time.
            bnf.lastVerification = bnh(FormatUtil.formatDateOptional(DateTime.Now));
            bnf.verificationPeriod = bnh(FormatUtil.formatDateOptional(verifiedUntil));
            // Invariant culture keeps the stored digits independent of the machine's locale, which
            // lets parseInt read them back.
            bnf.licensedRevision = bnh(ProductInfo.revision.ToString(System.Globalization.CultureInfo.InvariantCulture));
            bnf.licensedVersion = bnh(ProductInfo.versionStr);
            // Ties the record to the CPU ID of the machine where it was created; this class never
            // compares the ID again.
            bnf.hardwareID = bnh(SystemUtil.systemIDs.CPUID);
            bnf.licenseID = bnh(maxAccounts.ToString(System.Globalization.CultureInfo.InvariantCulture));
            bnf.licenseHolder = bnh(productKey);
            bnf.address = bnh(requestId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void serialize(LicenseFileUtil licenseFileUtil)
        {
            byte[] fileData;
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryFormatter serializer = new BinaryFormatter();
                    // The leading int is the schema version that deserialize reads first. It must
                    // equal LICENSE_DATA_SERIALIZATION_SCHEMA_VERSION (2), or loading fails in
                    // getDeserializedLicenseData.
                    serializer.Serialize(memoryStream, 2);
                    serializer.Serialize(memoryStream, bnf);
                    // The whole buffer is encrypted again on top of the per-field encryption,
                    // using the same key.
                    fileData = EncryptionUtil.EncryptBytes(memoryStream.ToArray(), Keys.EncryptionKey);
                }
            }
            catch (Exception e)
            {
                // No file has been created yet at this point, so returning leaves the existing
                // local licence untouched.
                Logging.error(null, LogTag.Exception, "Error serializing license".post(e), "This license will not be persistent after SYBENOR restarts", "License data:");
                return;
            }

            try
            {
                using (var stream = licenseFileUtil.createLocalLicense())
                {
                    // Writing starts at offset 0 of the stream returned by createLocalLicense.
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Write(fileData);
                }
            }
            catch (Exception e)
            {
                Logging.error(null, LogTag.Exception, "Error serializing license".post(e), "This license will not be persistent after SYBENOR restarts", "License data:");
                // Removes the local file after a failed write so that a partly written licence is
                // not left behind.
                licenseFileUtil.deleteLocalLicense();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseData deserialize(LicenseFileUtil licenseFileUtil)
        {
            LicenseData result;
            byte[] fileData = null;
            try
            {
                using (var stream = licenseFileUtil.openLocalLicense())
                {
                    // The whole file is read into one buffer because decryption works on the
                    // complete byte array.
                    fileData = new byte[stream.Length];
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(fileData, 0, (int)stream.Length);
                }
            }
            catch (Exception e)
            {
                Logging.error(null, LogTag.Exception, "Error reading license file".post(e), "Perhaps the license file is corrupted", "The local license could not be loaded");
                return null;
            }

            try
            {
                byte[] decryptedFileData = EncryptionUtil.DecryptBytes(fileData, Keys.EncryptionKey);

                BinaryFormatter deserializer = new BinaryFormatter();
                // With this binder only int and the container type can be created. Any other type
                // name raises SerializationException, which the catch below turns into a null
                // result.
                deserializer.Binder = new LicenseDataBinder();
                using (MemoryStream memoryStream = new MemoryStream(decryptedFileData))
                {
                    // Reads the version written first by serialize; a different leading type fails
                    // the cast and also ends in the catch.
                    int versionNumber = (int)deserializer.Deserialize(memoryStream);
                    result = getDeserializedLicenseData(deserializer, memoryStream, versionNumber);
                }
            }
            catch (Exception e)
            {
                Logging.error(null, LogTag.Exception, "Error deserializing license file - could not decrypt/interpret data".post(e), "License data (undeserialized, encrypted length):", "Serialization Schema Version (if determined):");
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Reverses bnh. A null field stays null so that optional values such as validUntil can be
        /// absent.
        /// </summary>
        private static string bng(string a)
        {
            if (a == null)
            {
                return null;
            }
            return EncryptionUtil.DecryptString(a, Keys.EncryptionKey);
        }

        /// <summary>
        /// Encrypts one field value for storage; null is kept as null instead of being encrypted.
        /// </summary>
        private static string bnh(string a)
        {
            if (a == null)
            {
                return null;
            }
            return EncryptionUtil.EncryptString(a, Keys.EncryptionKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LicenseData getDeserializedLicenseData(BinaryFormatter deserializer, MemoryStream memoryStream, int versionNumber)
        {
            // Only schema version 2 has a reader. For example, a file that starts with 1 goes to
            // the default branch, is logged, and then deserialize returns null.
            switch (versionNumber)
            {
                case LicenseDataSerializableContainer.LICENSE_DATA_SERIALIZATION_SCHEMA_VERSION:
                    {
                        LicenseData result = new LicenseData();
                        result.bnf = (LicenseDataSerializableContainer)deserializer.Deserialize(memoryStream);
                        return result;
                    }

                default:
                    Logging.error(null, LogTag.Exception, "No API available for deserializing the license data serialized using this version of SYBENOR", "Serialization Schema Version:", "Current Serialization Schema Version:");
                    // The exception is caught in deserialize, which logs the failure a second time
                    // and returns null.
                    throw ExceptionBuilder.buildArgumentOutOfRangeException(nameof(versionNumber)) as Exception;
            }
        }

        private sealed class LicenseDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(int).FullName)
                {
                    return typeof(int);
                }
                if (typeName == typeof(LicenseDataSerializableContainer).FullName)
                {
                    return typeof(LicenseDataSerializableContainer);
                }
                // Rejecting unknown names keeps BinaryFormatter from creating any object type
                // other than the two expected ones.
                throw new SerializationException("Unexpected type in license data: " + typeName);
            }
        }

        /// <summary>
        /// BinaryFormatter stores the fields by name, so renaming or removing a field changes the
        /// file format and needs a new schema version.
        /// </summary>
        [Serializable]
        private class LicenseDataSerializableContainer
        {
            public const int LICENSE_DATA_SERIALIZATION_SCHEMA_VERSION = 2;

            public string username, password;
            public string validUntil, lastVerification, verificationPeriod;
            public string licensedRevision, licensedVersion, hardwareID, licenseID, licenseHolder, address;
        }
    }
}
