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
            // The running WPF application, or null; WPF is loaded only when this is read.
            public static ApplicationRef application => ApplicationRef.current();
            public static long getUnixTimeStamp() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>The application as the callers use it: its dispatcher and Shutdown.</summary>
        public sealed class ApplicationRef
        {
            private readonly Application _application;

            private ApplicationRef(Application application) { _application = application; }

            internal static ApplicationRef current() => Application.Current == null ? null : new ApplicationRef(Application.Current);

            public DispatcherRef Dispatcher => new DispatcherRef(_application);

            public void Shutdown() => _application.Shutdown();
        }

        /// <summary>The application's dispatcher as the callers use it.</summary>
        public sealed class DispatcherRef
        {
            private readonly Application _application;

            internal DispatcherRef(Application application) { _application = application; }

            public void Invoke(Action action) => _application.Dispatcher.Invoke(action);
        }
    }
}
