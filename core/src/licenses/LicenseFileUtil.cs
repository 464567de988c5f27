using System.IO;

using core.util;
using System.Windows;


namespace core.licenses
{
    public class LicenseFileUtil
    {
        #region public members

        public LicenseFileUtil(string licenseFilePath)
        {
            syncLocation = licenseFilePath;
            localFolder = Path.GetDirectoryName(licenseFilePath);
        }

        public bool hasLocalLicense()
        {
            return File.Exists( syncLocation );
        }

        public FileStream createLocalLicense()
        {
            // ensure the directory exists
            Directory.CreateDirectory( localFolder );

            return File.Open( syncLocation, FileMode.Create );
        }

        /// <summary>
        /// Open the local license file.
        /// Must call hasLocalLicense first.
        /// </summary>
        /// <returns>The opened file.</returns>
        public FileStream openLocalLicense()
        {
            return File.OpenRead( syncLocation );
        }

        /// <summary>
        /// Must call hasLocalLicense first.
        /// </summary>
        public void deleteLocalLicense()
        {
            try
            {
                File.Delete( syncLocation );
                Directory.Delete( localFolder, false );
            }
            catch { } // if delete fails, then that's ok
        }

        #endregion

        #region private members

        private string localFolder;
        private string syncLocation;

        #endregion
    }
}
