using System;
using System.IO;
using System.Security.Cryptography;

namespace core.util
{
    public static class SecurityUtil
    {
        /// <summary>SHA-256 of the file's contents as a hex string.</summary>
        public static string getHashSHA256(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                return Convert.ToHexString(SHA256.HashData(stream));
            }
        }
    }
}
