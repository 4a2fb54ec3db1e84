/*
 * Maps an image MIME type, compared case-insensitively, to the matching System.Drawing
 * ImageFormat. A null input or any other type, such as "image/gif", gives null.
 */
using System.Drawing.Imaging;


namespace DRADELIN.Images.Utils
{
    public static class FormatUtils
    {
        public static ImageFormat ToImageFormat(this string instance)
        {
            switch (instance?.ToLowerInvariant())
            {
                case "image/png":
                    return ImageFormat.Png;

                case "image/jpeg":
                    return ImageFormat.Jpeg;

                case "image/bmp":
                    return ImageFormat.Bmp;

                default:
                    return null;
            }
        }
    }
}
