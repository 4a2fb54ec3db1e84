/*
 * Resizes an image to a target size. Failures are reported through an out string instead of being
 * thrown.
 */
using System;
using System.Drawing;

namespace DRADELIN.Images.Dom.Utils
{
    public static class SizeUtils
    {
        /// <summary>
        /// Resize the image to the specified width and height.
        /// </summary>
        /// <param name="image">The image to resize.</param>
        /// <param name="size"> The desired size</param>
        /// <returns> return image</returns>
        public static Image ResizeImage(this Image image, Size size, bool preserveAspectRatio, out string error)
        {
            Image resizedImage = null;
            error = "";
            try
            {
                int newWidth;
                int newHeight;
                if (preserveAspectRatio)
                {
                    int originalWidth = image.Width;
                    int originalHeight = image.Height;
                    float percentWidth = (float) size.Width/(float) originalWidth;
                    float percentHeight = (float) size.Height/(float) originalHeight;
                    // The smaller ratio makes both sides fit inside the box. For example, 400x200
                    // into 100x100 gives 0.25 and 0.5, so 0.25 is used and the result is 100x50,
                    // with casts that truncate.
                    float percent = percentHeight < percentWidth ? percentHeight : percentWidth;
                    newWidth = (int) (originalWidth*percent);
                    newHeight = (int) (originalHeight*percent);
                }
                else
                {
                    newWidth = size.Width;
                    newHeight = size.Height;
                }

                // A zero width or height here throws, so the method returns null and the message.
                resizedImage = new Bitmap(newWidth, newHeight);
                using (Graphics graphicsHandle = Graphics.FromImage(resizedImage))
                {
                    graphicsHandle.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphicsHandle.DrawImage(image, 0, 0, newWidth, newHeight);
                }
            }
            catch (Exception ex)
            {
                // If DrawImage throws after the Bitmap exists, that bitmap is still returned along
                // with the error text.
                error = ex.Message;
            }
            return resizedImage;
        }
    }
}
