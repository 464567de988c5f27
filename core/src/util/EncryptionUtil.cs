/*
 * Encrypts and decrypts strings and byte arrays with a password, and applies that to each of the
 * three fields of a SystemIDs record using Keys.EncryptionKey. Strings are encoded as UTF-16,
 * encrypted, and returned as Base64, and decryption runs these steps in reverse. Both directions
 * go through Transform, which derives the key and IV from the password and the fixed Salt. The
 * same password therefore always yields the same key and IV, so equal plaintexts give equal
 * ciphertexts.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Windows;
using static core.util.SystemUtil;
using core.system;

namespace core.util
{
    public class EncryptionUtil
    {

        
        /// <summary>
        /// Shared by every key derivation, so changing it makes all previously encrypted data
        /// undecryptable.
        /// </summary>
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// Each field is encrypted on its own, so every field of the result is a separate Base64
        /// string that DecryptSystemID must decrypt with the same key.
        /// </summary>
        public static SystemIDs EncryptSystemID(SystemIDs decrypted)
        {

            return new SystemIDs
            {
                ComputerName     = EncryptString(decrypted.ComputerName, Keys.EncryptionKey),
                CPUID            = EncryptString(decrypted.CPUID, Keys.EncryptionKey),
                OperatingSystem  = EncryptString(decrypted.OperatingSystem, Keys.EncryptionKey),
            };
        }

        public static SystemIDs DecryptSystemID(SystemIDs encrypted)
        {

            return new SystemIDs
            {
                ComputerName = DecryptString(encrypted.ComputerName, Keys.EncryptionKey),
                CPUID = DecryptString(encrypted.CPUID, Keys.EncryptionKey),
                OperatingSystem = DecryptString(encrypted.OperatingSystem, Keys.EncryptionKey),
            };
        }

        /// <summary>
        /// Key and IV come from one derived byte stream: the first 32 bytes are the key and the
        /// next 16 are the IV. Changing this order or these lengths changes both values and breaks
        /// decryption of stored data.
        /// </summary>
        private static byte[] Transform(byte[] data, string password, Func<SymmetricAlgorithm, ICryptoTransform> transformFactory)
        {
            byte[] result;
            using (var deriveBytes = new PasswordDeriveBytes(password, Salt))
            {
                using (var algorithm = new RijndaelManaged())
                {
                    algorithm.Key     = deriveBytes.GetBytes(32);
                    algorithm.IV      = deriveBytes.GetBytes(16);
                    algorithm.Padding = PaddingMode.PKCS7;

                    using (var transform = transformFactory(algorithm))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(data, 0, data.Length);
                                // Closing flushes the final padded block into memoryStream, so
                                // this must happen before ToArray. On decryption, a wrong password
                                // or corrupted input can fail here with a CryptographicException.
                                cryptoStream.Close();
                            }
                            result = memoryStream.ToArray();
                            memoryStream.Close();

                        }
                    }
                    algorithm.Clear();
                }
            }
            return result;
        }

        public static byte[] EncryptBytes(byte[] data, string password)
        {
            return Transform(data, password, (algorithm) => algorithm.CreateEncryptor());
        }

        public static string EncryptString(string clearText, string password)
        {
            // Encoding.Unicode is UTF-16LE, and DecryptString must decode with the same encoding.
            var data = EncryptBytes(System.Text.Encoding.Unicode.GetBytes(clearText), password);
          
            return Convert.ToBase64String(data);
        }

        public static byte[] DecryptBytes(byte[] data, string password)
        {
            return Transform(data, password, (algorithm) => algorithm.CreateDecryptor());
        }

        public static string DecryptString(string cipherText, string password)
        {
            // Throws if cipherText is null or not valid Base64.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            var plainText = DecryptBytes(cipherBytes, password);

            return System.Text.Encoding.Unicode.GetString(plainText);
        }

    }
}
