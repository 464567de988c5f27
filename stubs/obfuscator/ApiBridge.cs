// Stand-in for the obfuscator's ApiBridge: the file, line-separator and application helpers it put in place of
// plain framework calls (used by core.util.Assert). Each does the plain operation it stands for.
using System;
using System.IO;
using System.Text;
using System.Windows;

namespace ELCsApi
{
    public static class ApiBridge
    {
        public static class @file
        {
            public static string join(string path1, string path2) => Path.Combine(path1, path2);
            public static bool exists(string path) => File.Exists(path);
            public static void delete(string path) => File.Delete(path);
            public static void move(string source, string destination) => File.Move(source, destination);
            public static StreamWriter createWriter(string path, bool append, Encoding encoding) => new StreamWriter(path, append, encoding);
            public static string getFileName(string path) => Path.GetFileName(path);
        }

        public static class separator
        {
            public static readonly string lineBreak = Environment.NewLine;
        }

        public static class app
        {
            public static Application application => Application.Current;
            public static long getUnixTimeStamp() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
