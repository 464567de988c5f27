/*
 * Builds a crash-report package for an assertion. It copies the current and previous trace logs
 * into the temp folder under timestamped names. It then writes an encrypted text summary of the
 * assert site and the machine, and a minidump of the asserting thread. Whichever of these files
 * exist are packed into one encrypted 7z archive, and the loose copies are deleted, so only the
 * archive remains. Its path is exposed through zippedReportFilePath, Dispose deletes it, and
 * decrypt reads a summary file back with the same key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace core.diagnostics
{
    using System.Text;
    using core.system;
    using core.util;

    public class ErrorReport : IDisposable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ErrorReport(AssertEventArgs args)
        {
            DateTime now = DateTime.UtcNow;
            // One UTC timestamp with a two-digit year and dots between the time parts tags every
            // file of this report, so they group together and differ between reports made in
            // different seconds.
            string datetimeExp = now.ToString("yyMMdd-HH.mm.ss");

            List<string> filesToZip = new List<string>();

            // trace file
            if (File.Exists(Assert.TRACE_FILE_PATH))
            {
                // The log is copied rather than zipped in place because the cleanup loop below
                // deletes every path in filesToZip; the copy overwrites any leftover file of the
                // same name.
                string zippedTraceFile = Path.Combine(Path.GetTempPath(), $"trace-{datetimeExp}.log");
                File.Copy(Assert.TRACE_FILE_PATH, zippedTraceFile, true);
                filesToZip.Add(zippedTraceFile);
            }

            // old trace file
            if (File.Exists(Assert.OLD_FILE_PATH))
            {
                string zippedOldTraceFile = Path.Combine(Path.GetTempPath(), $"trace-old-{datetimeExp}.log");
                File.Copy(Assert.OLD_FILE_PATH, zippedOldTraceFile, true);
                filesToZip.Add(zippedOldTraceFile);
            }

            // message file
            string tracePath = Path.Combine(Path.GetTempPath(), $"trace-{datetimeExp}.txt");
            // The summary path is added before it is written; if writing leaves no file, the
            // RemoveAll step drops it.
            filesToZip.Add(tracePath);
            createReportFile(tracePath, args);

            // dump file
            string dumpPath = Path.Combine(Path.GetTempPath(), $"dump-{datetimeExp}.dmp");
            // The dump targets the thread that raised the assert, taken from args.threadID; if no
            // dump file appears, RemoveAll below removes its path.
            MiniDump.writeDump(dumpPath, args.threadID, MiniDump.Type.Normal);
            filesToZip.Add(dumpPath);

            // remove non-exist files
            filesToZip.RemoveAll(f => !File.Exists(f));

            // zip all files
            m_zippedReportFilePath = makeReportZipFile(filesToZip, datetimeExp);

            // delete zipped source files
            foreach (string path in filesToZip)
            {
                // Cleanup is best effort: a file that cannot be deleted stays in temp, and the
                // loop still tries the remaining ones.
                try
                {
                    File.Delete(path);
                }
                catch ( Exception ) { }
            }
        }

        /// <summary>
        /// NoInlining keeps this method as its own frame in stack traces and dumps.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void createReportFile(string path, AssertEventArgs args)
        {
            System.Action<string> appendLine;
            var sb = new StringBuilder();
            appendLine = (str) => sb.AppendLine(str);

            // The first line names the assert site by file name only, then line, member and
            // condition text; two blank lines follow, then the captured stack trace, or an empty
            // line when there is none.
            appendLine(string.Format("assert({0}, {1}, {2}, {3})", Path.GetFileName(args.filePath), args.lineNumber, args.memberName, args.conditionExpression));
            appendLine("");
            appendLine("");
            appendLine(args.stackTrace?.ToString() ?? "");

            OperatingSystem os = Environment.OSVersion;
            var p = Process.GetCurrentProcess();
            SystemUtil.SystemIDs systemIDs = SystemUtil.systemIDs;

            SystemUtil.SystemProperties systemProperties = SystemUtil.getSystemProperties();
            appendLine("");
            appendLine("---- System Properties ----");
            appendLine($"ComputerName = {systemIDs.ComputerName}");
            appendLine($"UserName = {systemProperties.UserName}");
            appendLine($"ProductName = {systemProperties.ProductName}");
            appendLine($"OperatingSystem = {systemIDs.OperatingSystem}");
            appendLine($"OS platform = {os.Platform}");
            appendLine($"OS version = {os.VersionString}");
            appendLine($"CPUID = {systemIDs.CPUID}");
            appendLine($"Memory = {Environment.WorkingSet}");
            // Private bytes are turned into whole MiB by two integer divisions, e.g. 268435456
            // becomes 256, while the Memory line above stays in bytes.
            appendLine($"Physical memory = {p.PrivateMemorySize64 / 1024 / 1024}");

            // The whole summary is encrypted with TraceLogKey before it reaches disk, and decrypt
            // below is the matching reader.
            File.WriteAllText(path, core.util.EncryptionUtil.EncryptString(sb.ToString(), Keys.TraceLogKey));
        }

        public static string decrypt(string reportFilePath)
        {
            return core.util.EncryptionUtil.DecryptString(File.ReadAllText(reportFilePath), Keys.TraceLogKey);
        }

        /// <summary>
        /// Holds null when no archive was produced; set once by the constructor and cleared by
        /// Dispose.
        /// </summary>
        string m_zippedReportFilePath;
        public string zippedReportFilePath { get { return m_zippedReportFilePath; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string makeReportZipFile(List<string> files, string datetimeExp)
        {
            SevenZip.SevenZipCompressor sevenZipper = new SevenZip.SevenZipCompressor();
            // Entries are stored by file name only, without their temp folder path.
            sevenZipper.DirectoryStructure = false;
            sevenZipper.ArchiveFormat = SevenZip.OutArchiveFormat.SevenZip;
            sevenZipper.TempFolderPath = Path.GetTempPath();
            sevenZipper.CompressionLevel = SevenZip.CompressionLevel.Low;
            sevenZipper.ZipEncryptionMethod = SevenZip.ZipEncryptionMethod.Aes256;
            sevenZipper.IncludeEmptyDirectories = true;

            // The name joins the product version and the report timestamp; the same string is
            // passed to CompressFilesEncrypted next to the path, and the output is 7z format
            // despite the .zip extension.
            string zipFileName = $"{ProductInfo.versionStr}-report-{datetimeExp}";
            string zipFilePath = Path.Combine(sevenZipper.TempFolderPath, zipFileName + ".zip");

            sevenZipper.CompressFilesEncrypted(zipFilePath, zipFileName, files.ToArray());

            // A compressor run that left no file yields null instead of an exception.
            if (File.Exists(zipFilePath))
                return zipFilePath;
            else
                return null;
        }

        #region IDisposable Support
        private bool disposedValue = false;

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                try {
                    // With a null path the delete throws and the empty catch swallows it, as it
                    // does for a file that is missing or in use.
                    File.Delete(m_zippedReportFilePath);
                }
                catch {
                }
                if (disposing) {
                    m_zippedReportFilePath = null;
                }

                // Any later Dispose call does nothing.
                disposedValue = true;
            }
        }
        #endregion
    }
}
