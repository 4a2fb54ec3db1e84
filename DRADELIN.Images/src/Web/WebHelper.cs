/*
 * Stores an uploaded HttpPostedFile under a new GUID name in the target directory. For images it
 * also writes a small and a medium resized copy into the subfolders "s" and "m", and sets their
 * URLs on the returned XImage. Every failure inside the work is caught and stored as the XImage's
 * FileError, so callers always get an XImage and must check FileError. Thumbnail sizes come from
 * the arguments or, when those are empty, from request values such as "200x150", with fixed
 * fallbacks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.MimeTypes;
using DRADELIN.Base.Common.Utils.Path;
using DRADELIN.Images.Dom;
using DRADELIN.Images.Dom.Utils;
using DRADELIN.Images.Utils;
using PathUtils = DRADELIN.Base.Common.Utils.Path.PathUtils;

namespace DRADELIN.Images.Web
{
    public static class WebHelper
    {
        /// <summary>
        /// Parses a "WIDTHxHEIGHT" request value for tagName. For example, "300x200" gives 300×200,
        /// and "300xx200" also does because empty pieces are dropped. Values like "300", "0x200" or
        /// "ax200" keep the default: 128×96 for small and for any unknown tag, 256×192 for medium.
        /// </summary>
        private static Size GetDefaultResizedSize(HttpContext context, string tagName)
        {
            var fWidth = 0;
            var fHeight = 0;

            var result = Size.Empty;

            switch (tagName)
            {
                case "smallSize":
                    result = new Size(128, 96);
                    break;

                case "mediumSize":
                    result = new Size(256, 192);
                    break;

                default:
                    result = new Size(128, 96);
                    break;
            }

            // The HttpRequest indexer looks in the query string, the form, cookies and server
            // variables.
            var str = context.Request[tagName];

            if (!string.IsNullOrEmpty(str))
            {
                var strSplitted = str.Split(new[] { 'x' }, StringSplitOptions.RemoveEmptyEntries);

                if (strSplitted.Length == 2 && int.TryParse(strSplitted[0], out fWidth) && fWidth > 0 &&
                    int.TryParse(strSplitted[1], out fHeight) && fHeight > 0)
                {
                    result = new Size(fWidth, fHeight);
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the upload as posted. When the result's FileType is FileTypes.Image, it reloads
        /// the file from disk and writes both thumbnails as JPEG, whatever the source format. Url
        /// is set right after saving, so an entry whose resizing failed has both a Url and a
        /// FileError.
        /// </summary>
        public static XImage CreateImageJpeg(HttpContext context, HttpPostedFile file, DirectoryInfo di,
            string uploadUrl, Size smallSize, Size mediumSize)
        
        {
            var result = new XImage();
            var id = Guid.NewGuid().ToString();
            var originalName = file.FileName;
            result.OriginalName = originalName;
            // A name that Path.GetExtension rejects gives null, which falls back to octet-stream.
            // Otherwise the extension, without its dot and lower-cased (for example "JPG" becomes
            // "jpg"), selects the MIME type.
            var ext = ExceptionsEater.CallDefault(() => Path.GetExtension(originalName), (string)null);

            result.MimeType = string.IsNullOrEmpty(ext)
                ? MimeTypeCollections.OctetStream
                : ext.TrimStart('.').ToLowerInvariant().ToMimeType();

            // The stored name is the GUID plus the original extension, so uploads with the same
            // name get distinct files.
            var fileName = id + ext;

            if (!ExceptionsEater.TryCallDefault(() =>
            {
                var fullName = Path.Combine(di.FullName, fileName);

                file.SaveAs(fullName);

                if (!File.Exists(fullName))
                {
                    throw new SimpleErrorMessageException("result file not exists");
                }

                result.Url = uploadUrl + id + ext;

                var fileType = result.FileType;
                if (fileType == FileTypes.Image)
                {
                    var fileNameSmall = id + "_small.jpeg";
                    
                    var fileNameMedium = id + "_medium.jpeg";

                    // Image.FromFile keeps the file locked until it is disposed, which happens
                    // after both thumbnails are saved.
                    using (var fsResult = System.Drawing.Image.FromFile(fullName))
                    {
                        #region small

                        // Empty size arguments are resolved only here, when the file is an image.
                        if (smallSize.IsEmpty)
                        {
                            smallSize = GetDefaultResizedSize(context, "smallSize");
                        }

                        using (var imageSmall = fsResult.ResizeImage(smallSize, true, out string messageSmall))
                        {
                            if (imageSmall == null)
                            {
                                throw new SimpleErrorMessageException($"resize error (small): {messageSmall}");
                            }
                            // The subfolder is created on first use.
                            var pathSmall = Path.Combine(di.FullName, "s");

                            if (!Directory.Exists(pathSmall))
                            {
                                Directory.CreateDirectory(pathSmall);
                            }

                            imageSmall.Save(Path.Combine(pathSmall, fileNameSmall), ImageFormat.Jpeg);
                        }

                        #endregion

                        #region medium

                        if (mediumSize.IsEmpty)
                        {
                            mediumSize = GetDefaultResizedSize(context, "mediumSize");
                        }

                        using (var imageMedium = fsResult.ResizeImage(mediumSize, true, out string messageMedium))
                        {
                            if (imageMedium == null)
                            {
                                throw new SimpleErrorMessageException($"resize error (medium): {messageMedium}");
                            }
                            var pathMedium = Path.Combine(di.FullName, "m");

                            if (!Directory.Exists(pathMedium))
                            {
                                Directory.CreateDirectory(pathMedium);
                            }

                            imageMedium.Save(Path.Combine(pathMedium, fileNameMedium), ImageFormat.Jpeg);
                        }

                        #endregion

                        // Thumbnail URLs join uploadUrl, the subfolder and the name with '/',
                        // while Url above is plain concatenation.
                        result.Surl = PathUtils.Combine('/', false, uploadUrl, "s", fileNameSmall);
                        result.Murl = PathUtils.Combine('/', false, uploadUrl, "m", fileNameMedium);
                    }
                }
            }, out var ex))
            {
                // The message is recorded either way; SimpleErrorMessageException marks the
                // messages raised by this method's own checks.
                if (ex is SimpleErrorMessageException seme)
                {
                    result.FileError = seme.Message;
                }
                else
                {
                    result.FileError = ex.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the source format. For images it decodes the upload stream and saves the original
        /// and both thumbnails in the ImageFormat mapped from the MIME type; only PNG, JPEG and BMP
        /// map, and any other type ends with a FileError. Non-images are saved as posted.
        /// </summary>
        public static XImage CreateImageInCorrectFormat(HttpContext context, HttpPostedFile file, DirectoryInfo di,
            string uploadUrl, Size smallSize, Size mediumSize)
        {
            var result = new XImage();
            var id = Guid.NewGuid().ToString();
            var originalName = file.FileName;
            result.OriginalName = originalName;
            var ext = ExceptionsEater.CallDefault(() => Path.GetExtension(originalName), (string)null);

            result.MimeType = string.IsNullOrEmpty(ext)
                ? MimeTypeCollections.OctetStream
                : ext.TrimStart('.').ToLowerInvariant().ToMimeType();

            var fileName = id + ext;

            if (!ExceptionsEater.TryCallDefault(() =>
            {
                var fullName = Path.Combine(di.FullName, fileName);

                // Url is set before anything is written, so it is present even when the file was
                // never stored.
                result.Url = uploadUrl + id + ext;

                var fileType = result.FileType;
                if (fileType == FileTypes.Image)
                {
                    // Thumbnail names keep the original extension, for example "<guid>_small.png".
                    var fileNameSmall = id + "_small" + ext;

                    var fileNameMedium = id + "_medium" + ext;

                    var imageFormat = result.MimeType.ToImageFormat();

                    if (imageFormat == null)
                    {
                        throw new SimpleErrorMessageException($"unsupported image format {result.MimeType}");
                    }

                    // The original is re-encoded from the decoded image rather than copied byte
                    // for byte, so the stored file can differ from the upload.
                    using (var fsResult = System.Drawing.Image.FromStream(file.InputStream))
                    {
                        fsResult.Save(fullName, imageFormat);

                        if (!File.Exists(fullName))
                        {
                            throw new SimpleErrorMessageException("result file not exists");
                        }

                        #region small

                        if (smallSize.IsEmpty)
                        {
                            smallSize = GetDefaultResizedSize(context, "smallSize");
                        }

                        using (var imageSmall = fsResult.ResizeImage(smallSize, true, out var messageSmall))
                        {
                            if (imageSmall == null)
                            {
                                throw new SimpleErrorMessageException($"resize error (small): {messageSmall}");
                            }
                            var pathSmall = Path.Combine(di.FullName, "s");

                            if (!Directory.Exists(pathSmall))
                            {
                                Directory.CreateDirectory(pathSmall);
                            }

                            imageSmall.Save(Path.Combine(pathSmall, fileNameSmall), imageFormat);
                        }

                        #endregion

                        #region medium

                        if (mediumSize.IsEmpty)
                        {
                            mediumSize = GetDefaultResizedSize(context, "mediumSize");
                        }

                        using (var imageMedium = fsResult.ResizeImage(mediumSize, true, out var messageMedium))
                        {
                            if (imageMedium == null)
                            {
                                throw new SimpleErrorMessageException($"resize error (medium): {messageMedium}");
                            }
                            var pathMedium = Path.Combine(di.FullName, "m");

                            if (!Directory.Exists(pathMedium))
                            {
                                Directory.CreateDirectory(pathMedium);
                            }

                            imageMedium.Save(Path.Combine(pathMedium, fileNameMedium), imageFormat);
                        }

                        #endregion

                        result.Surl = PathUtils.Combine('/', false, uploadUrl, "s",
                            fileNameSmall);
                        result.Murl = PathUtils.Combine('/', false, uploadUrl, "m",
                            fileNameMedium);
                    }
                }
                else
                {
                    file.SaveAs(fullName);

                    if (!File.Exists(fullName))
                    {
                        throw new SimpleErrorMessageException("result file not exists");
                    }
                }
            }, out var ex))
            {
                if (ex is SimpleErrorMessageException seme)
                {
                    result.FileError = seme.Message;
                }
                else
                {
                    result.FileError = ex.Message;
                }
            }

            return result;
        }
    }
}
