/*
 * Serves three image operations that share one addressing scheme. clientId, objectType and
 * objectId are joined into a folder under ~/images, which is mapped to a physical directory and
 * checked to stay inside the images root. The same folder is mirrored as a public URL built from
 * the request authority and the application path. Upload writes each posted file through
 * WebHelper.CreateImageJpeg and returns the resulting XImage list, while the listing methods read
 * files back and return their URLs. Upload reports problems by throwing; the listing methods
 * return an empty GetImagesUrlsResponse instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DRADELIN.Images.Dom;
using System.IO;
using System.Drawing;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Path;
using DRADELIN.Images.Web.Dto;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using System.Globalization;

namespace DRADELIN.Images.Web
{
    public class ImagesUploadingRequestProcessor : IImagesUploadingRequestProcessor
    {
        /// <summary>
        /// Throws SimpleErrorMessageException for a folder outside the images root or for a request
        /// without files; the dispatcher turns either into an error response.
        /// </summary>
        public ServiceResponse ProcessUploadRequest(HttpContext context, string customPort)
        {
            string objectType = PathUtils.Combine('/', false, new string[] {
                    context.Request["clientId"],
                    context.Request["objectType"],
                    context.Request["objectId"]
                });
            if (string.IsNullOrEmpty(objectType))
            {
                // With no identifying fields, the images go to a per-day folder named from the
                // current local date as day, month and four-digit year with no separators.
                objectType = DateTime.Now.Date.ToString("ddMMyyyy");
            }

            DirectoryInfo di = new DirectoryInfo(
                context.Server.MapPath(PathUtils.Combine('/', false, new string[] { "~", "images", objectType }))
            );

            // The check runs before di.Create, so no directory is made for a path that resolves
            // outside the images root.
            if (!IsInsideImagesFolder(context, di))
            {
                throw new SimpleErrorMessageException("wrong directory");
            }

            if (!di.Exists)
            {
                di.Create();
            }

            string imagesSystemFolder = context.Request.ApplicationPath;
            // ApplicationPath is / for a root application and has no trailing slash otherwise, so
            // one is added to keep the URL segments apart.
            if (imagesSystemFolder != null && (!imagesSystemFolder.EndsWith("/")))
            {
                imagesSystemFolder += "/";
            }

            string directoryPath = context.Request.Url.GetLeftPart(UriPartial.Authority);
            if (!string.IsNullOrEmpty(customPort))
            {
                // GetLeftPart already includes a non-default port, so customPort must only be
                // given when the request URL has none; otherwise host:8080 becomes host:8080:9000.
                directoryPath = directoryPath + ":" + customPort;
            }

            directoryPath = PathUtils.Combine('/', true, new string[] {
                    directoryPath,
                    imagesSystemFolder,
                    "images",
                    objectType
                });

            // Both sizes are read from JSON request fields and passed unchanged to CreateImageJpeg
            // for every file.
            System.Drawing.Size smallSize = context.Request["smallSize"].Deserialize<System.Drawing.Size>(System.Drawing.Size.Empty);
            System.Drawing.Size mediumSize = context.Request["mediumSize"].Deserialize<System.Drawing.Size>(System.Drawing.Size.Empty);

            HttpFileCollection files = context.Request.Files;
            if (files.Count <= 0)
            {
                throw new SimpleErrorMessageException("files list emty");
            }

            List<XImage> imageSet = new List<XImage>();
            // Iterating an HttpFileCollection yields form field names, which then serve as keys to
            // fetch each posted file.
            foreach (string al in files)
            {
                imageSet.Add(
                    WebHelper.CreateImageJpeg(context, files[al], di, directoryPath, smallSize, mediumSize)
                );
            }

            var response = new UploadImagesServiceResponse()
            {
                State = "1",
                Error = "",
                Data = imageSet
            };

            return response;
        }

        /// <summary>
        /// Lists files in the folder and its direct subfolders whose creation date matches the date
        /// field. objectId is left out of the path, so one call covers all objects of a client and
        /// type. Returns an empty response for a date not in dd.MM.yyyy form, for empty clientId
        /// and objectType, or for a folder outside the images root.
        /// </summary>
        public GetImagesUrlsResponse ProcessGetImagesUrlByDateRequest(HttpContext context)
        {
            string objectType = PathUtils.Combine('/', false, new string[] {
                    context.Request["clientId"],
                    context.Request["objectType"]
                });

            DateTime searchDate;
            string searchDateStr = context.Request["date"].ToString();
            if (DateTime.TryParseExact(searchDateStr, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out searchDate) == false)
                return new GetImagesUrlsResponse();

            if (string.IsNullOrEmpty(objectType))
                return new GetImagesUrlsResponse();

            DirectoryInfo di = new DirectoryInfo(
                context.Server.MapPath(PathUtils.Combine('/', false, new string[] { "~", "images", objectType }))
            );

            if (!IsInsideImagesFolder(context, di))
                return new GetImagesUrlsResponse();

            string imagesSystemFolder = context.Request.ApplicationPath;
            if (imagesSystemFolder != null && (!imagesSystemFolder.EndsWith("/")))
            {
                imagesSystemFolder += "/";
            }

            string directoryPath = context.Request.Url.GetLeftPart(UriPartial.Authority);

            directoryPath = PathUtils.Combine('/', true, new string[] {
                    directoryPath,
                    imagesSystemFolder,
                    "images",
                    objectType
                });

            List<string> urls = new List<string>();
            if (di.Exists)
            {
                FileInfo[] files = di.GetFiles();

                foreach (FileInfo fi in files)
                {
                    // Only the calendar date of the local creation time is compared, so any time
                    // on the requested day matches.
                    if (fi.CreationTime.Date == searchDate.Date)
                    {
                        urls.Add(directoryPath + fi.Name);
                    }
                }

                // Only one level of subfolders is searched; their files get the subfolder name
                // inserted into the URL.
                foreach (DirectoryInfo diInside in di.GetDirectories())
                {
                    foreach (FileInfo fi in diInside.GetFiles())
                    {
                        if (fi.CreationTime.Date == searchDate.Date)
                        {
                            urls.Add(directoryPath + diInside.Name + "/" + fi.Name);
                        }
                    }
                }
            }

            ImagesUrlsResult result = new ImagesUrlsResult();
            result.Urls = urls;
            result.Log = di.FullName;

            var response = new GetImagesUrlsResponse()
            {
                State = "1",
                Error = "",
                Data = result
            };

            return response;
        }

        /// <summary>
        /// Uses the same addressing and per-day fallback as the upload, but returns URLs for every
        /// file directly in that folder, with no subfolders and no date filter. A missing folder
        /// gives a success response with an empty list.
        /// </summary>
        public GetImagesUrlsResponse ProcessGetImagesUrlRequest(HttpContext context)
        {
            string objectType = PathUtils.Combine('/', false, new string[] {
                    context.Request["clientId"],
                    context.Request["objectType"],
                    context.Request["objectId"]
                });

            if (string.IsNullOrEmpty(objectType))
            {
                objectType = DateTime.Now.Date.ToString("ddMMyyyy");
            }

            DirectoryInfo di = new DirectoryInfo(
                context.Server.MapPath(PathUtils.Combine('/', false, new string[] { "~", "images", objectType }))
            );

            if (!IsInsideImagesFolder(context, di))
                return new GetImagesUrlsResponse();

            string imagesSystemFolder = context.Request.ApplicationPath;
            if (imagesSystemFolder != null && (!imagesSystemFolder.EndsWith("/")))
            {
                imagesSystemFolder += "/";
            }

            string directoryPath = context.Request.Url.GetLeftPart(UriPartial.Authority);

            directoryPath = PathUtils.Combine('/', true, new string[] {
                    directoryPath,
                    imagesSystemFolder,
                    "images",
                    objectType
                });

            List<string> urls = new List<string>();
            if (di.Exists)
            {
                FileInfo[] files = di.GetFiles();
                foreach (FileInfo fi in files)
                {
                    urls.Add(directoryPath + fi.Name);
                }
            }

            ImagesUrlsResult result = new ImagesUrlsResult();
            result.Urls = urls;
            result.Log = di.FullName;

            var response = new GetImagesUrlsResponse()
            {
                State = "1",
                Error = "",
                Data = result
            };

            return response;
        }

        /// <summary>
        /// Resolves both paths fully, which removes .. segments, then ends each with exactly one
        /// separator before a case-insensitive prefix check. The added separator keeps a sibling
        /// such as images2 from matching the images root.
        /// </summary>
        private static bool IsInsideImagesFolder(HttpContext context, DirectoryInfo di)
        {
            char sep = System.IO.Path.DirectorySeparatorChar;
            string root = System.IO.Path.GetFullPath(context.Server.MapPath("~/images")).TrimEnd(sep) + sep;
            string target = System.IO.Path.GetFullPath(di.FullName).TrimEnd(sep) + sep;
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
