/*
 * Copies or deletes a file and reports the outcome as a bool, turning any exception into false.
 */
using System;
using System.Windows;
using System.IO;

namespace core.util
{
    public class FileUtil
    {
        public static bool CopyToExperimentFolder(string fromFile, string toFile)
        {
            try
            {
                // A missing source gives false, and an existing destination is overwritten.
                if (File.Exists(fromFile))
                    File.Copy(fromFile, toFile, true);
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool DeleteFromExperimentFolder(string fromFile)
        {
            try
            {
                // A file that is already absent counts as success, so true means the file does not
                // exist afterwards.
                if (File.Exists(fromFile))
                    File.Delete(fromFile);
            }
            catch (Exception)
            {

                return false;
            }
            return true;
        }
    }
}
