/*
 * Classifies a file path as an image or a video by its lowercase extension and reports pixel
 * dimensions for existing files. GetResolution relies on both checks, so an extension added to
 * either one changes its results.
 */
using System;
using System.Drawing;
using System.IO;

namespace cydetra.gui.util
{
    public static class FileInfoUtil
    {
        public static Boolean isImage(String filePath)
        {
            // The comparison ignores case, so "PHOTO.JPG" gives ".jpg" and counts as an image.
            String ext = Path.GetExtension(filePath).ToLower();
            return ext == ".png" || ext == ".jpg" || ext == ".jpeg";
        }
        public static Boolean isVideo(String filePath)
        {
            String ext = Path.GetExtension(filePath).ToLower();
            return ext == ".mp4";
        }

        public static Boolean GetResolution(String file, out double widthPx, out double heightPx)
        {
            if (!File.Exists(file))
            {  heightPx = widthPx = 0; return false;  }
            if (isImage(file))
            {   // png, jpeg, jpg
                // The using block disposes the image, which releases the file opened by
                // Image.FromFile once its size has been read.
                using (Image img = Image.FromFile(file))
                {
                    heightPx = img.Height;
                    widthPx = img.Width;
                    return true;
                }
            }
            if (isVideo(file))
            {   // mp4
                // An .mp4 counts as a success but reports 0 by 0, so callers cannot tell its real
                // size from this result.
                heightPx = widthPx = 0;
                return true;
            }
            heightPx = widthPx = 0;
            return false;
        }


    }
}
