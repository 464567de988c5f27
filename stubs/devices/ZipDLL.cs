// Stand-in for the helper that loads the native 7z library used by SevenZipSharp. The SevenZip
// replacement in this project is managed code (System.IO.Compression), so there is nothing to load.
namespace core.util
{
    public static class ZipDLL
    {
        public static void load()
        {
        }
    }
}
