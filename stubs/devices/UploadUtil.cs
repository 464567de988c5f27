// Stand-in for the upload of error reports to a file-hosting service (Dropbox). There is no such
// service here: the upload completes at once without a network and sends nothing.
using System.Threading.Tasks;

namespace core.util
{
    public static class UploadUtil
    {
        public static Task uploadToDropboxAsync(string filePath)
        {
            return Task.CompletedTask;
        }
    }
}
