using System.IO;

namespace core.util
{
    public static class IOUtil
    {
        public static string combinePath(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public static void createFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static bool isFolder(string path)
        {
            return Directory.Exists(path);
        }

        public static bool isFile(string path)
        {
            return File.Exists(path);
        }

        public static void deleteFolder(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        public static void deleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
