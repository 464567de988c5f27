using System.IO;
using core.project;
using core.util;

namespace core.recording
{
    public static class TableExporterFactory
    {
        /// <summary>
        /// Check whether the given file path lies in an existing directory and has a valid extension for table export.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool isValidFilePath(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            string extension = Path.GetExtension(filePath);
            if (!Directory.Exists(directory))
            {
                return false;
            }
            if (extension.Equals(".xlsx", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return extension.Equals(".csv", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates an object for exporting a table. The type of the object, is determined by the given output file path (extension).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TableExporter create(string filePath, bool includeHeader)
        {
            string extension = Path.GetExtension(filePath);
            if (extension.Equals(".xlsx", System.StringComparison.OrdinalIgnoreCase))
            {
                return new TableExporterXSLX(filePath, includeHeader);
            }
            if (extension.Equals(".csv", System.StringComparison.OrdinalIgnoreCase))
            {
                return new TableExporterCSV(filePath, includeHeader);
            }
            Assert.assert(false, "#TableExporterFactory.create(string, bool)", "Unsupported file extension!", "Only xlsx and csv files are supported for table export. (recording.TableExporterFactory.create)", 41);
            return null;
        }
    }
}
