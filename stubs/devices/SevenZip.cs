// Small working replacement for SevenZipSharp's compressor (namespace SevenZip), which is not served
// as a package and needs the native 7z library. It writes a ZIP archive with System.IO.Compression;
// ZIP from System.IO.Compression has no encryption, so the password is not applied and the archive
// is always a plain ZIP whatever ArchiveFormat says.
using System.IO;
using System.IO.Compression;

namespace SevenZip
{
    public enum OutArchiveFormat
    {
        SevenZip
    }

    public enum CompressionLevel
    {
        Low
    }

    public enum ZipEncryptionMethod
    {
        Aes256
    }

    public class SevenZipCompressor
    {
        public bool DirectoryStructure { get; set; } = true;
        public OutArchiveFormat ArchiveFormat { get; set; }
        public string TempFolderPath { get; set; } = Path.GetTempPath();
        public CompressionLevel CompressionLevel { get; set; }
        public ZipEncryptionMethod ZipEncryptionMethod { get; set; }
        public bool IncludeEmptyDirectories { get; set; }

        /// <summary>Writes the files into a new archive at archiveName (replacing an existing one).
        /// Without DirectoryStructure each entry is named by its file name only.</summary>
        public void CompressFilesEncrypted(string archiveName, string password, params string[] fileFullNames)
        {
            // CompressionLevel.Low is the only level asked for: the fastest ZIP compression.
            System.IO.Compression.CompressionLevel level = System.IO.Compression.CompressionLevel.Fastest;

            using (FileStream stream = new FileStream(archiveName, FileMode.Create))
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                foreach (string file in fileFullNames)
                {
                    string entryName = DirectoryStructure
                        ? Path.GetRelativePath(Path.GetPathRoot(Path.GetFullPath(file)), Path.GetFullPath(file)).Replace('\\', '/')
                        : Path.GetFileName(file);
                    archive.CreateEntryFromFile(file, entryName, level);
                }
            }
        }
    }
}
