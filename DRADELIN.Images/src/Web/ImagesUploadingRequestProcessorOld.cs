/*
 * Builds the target folder by hand instead of through the shared path helper, and converts each
 * posted file with XImageOld.Convert. It creates the folder when it is missing and refuses one
 * that resolves outside ~/images. The result is an UploadImagesServiceResponseOld with State 1
 * that lists the converted images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using DRADELIN.Images.Dom;
using System.IO;
using System.Drawing;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Path;
using DRADELIN.Images.Web.Dto;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Images.Web
{
    public class ImagesUploadingRequestProcessorOld : IImagesUploadingRequestProcessor
    {
        public ServiceResponse ProcessUploadRequest(HttpContext context, string customPort)
        {
            string uploadDir = "images";
            string subDir = "";
            // The folder is built from the innermost part outward: clientId 5, objectType car and
            // objectId 12 give 5/car/12, while clientId 5 alone gives 5/ with a trailing slash.
            object tmpImgObjectId = context.Request["objectId"];
            if (!String.IsNullOrEmpty(Convert.ToString(tmpImgObjectId)))
                subDir = tmpImgObjectId.ToString();

            object tmpImgObjectType = context.Request["objectType"];
            if (!String.IsNullOrEmpty(Convert.ToString(tmpImgObjectType)))
                subDir = tmpImgObjectType + "/" + subDir;

            object tmpClientId = context.Request["clientId"];
            if (!String.IsNullOrEmpty(Convert.ToString(tmpClientId)))
                subDir = tmpClientId + "/" + subDir;

            // With none of the three fields, the folder falls back to a per-day name built from
            // the current local date.
            if (String.IsNullOrEmpty(subDir))
                subDir = DateTime.Now.Date.ToString("ddMMyyyy");
            DirectoryInfo di = new DirectoryInfo(context.Server.MapPath("~/" + uploadDir + "/" + subDir));
            if (!IsInsideFolder(context.Server.MapPath("~/" + uploadDir), di))
                throw new SimpleErrorMessageException("wrong directory");
            if (!di.Exists)
                di.Create();

            // The public URL always ends with a slash, so an image file name can be appended to it
            // directly.
            string directoryPath = context.Request.Url.GetLeftPart(UriPartial.Authority) + (context.Request.ApplicationPath.EndsWith("/") ? context.Request.ApplicationPath : (context.Request.ApplicationPath + "/")) + uploadDir + "/" + subDir + "/";

            Size smallSize = Size.Empty;
            Size mediumSize = Size.Empty;
            // If either JSON field fails to parse, both sizes are reset to Size.Empty, so a valid
            // one is lost too; an empty field just leaves its own size empty.
            try
            {
                if (!String.IsNullOrEmpty(context.Request["smallSize"]))
                {
                    smallSize = (Size)JsonConvert.DeserializeObject(context.Request["smallSize"], typeof(Size));
                }

                if (!String.IsNullOrEmpty(context.Request["mediumSize"]))
                {
                    mediumSize = (Size)JsonConvert.DeserializeObject(context.Request["mediumSize"], typeof(Size));
                }
            }
            catch (Exception)
            {
                smallSize = Size.Empty;
                mediumSize = Size.Empty;
            }

            HttpFileCollection files = context.Request.Files;
            if (files.Count <= 0)
            {
                throw new SimpleErrorMessageException("files list emty");
            }

            List<XImageOld> imageSet = new List<XImageOld>();
            foreach (string al in files)
            {
                XImageOld img = new XImageOld();
                img.Convert(context, files[al], di, directoryPath, smallSize, mediumSize);
                imageSet.Add(img);
            }

            var response = new UploadImagesServiceResponseOld()
            {
                State = "1",
                Error = "",
                Data = imageSet
            };

            return response;
        }

        /// <summary>
        /// Applies the same containment rule as the newer handler, but takes the base folder as a
        /// parameter: both full paths get exactly one trailing separator before a case-insensitive
        /// prefix comparison.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, DirectoryInfo di)
        {
            char sep = System.IO.Path.DirectorySeparatorChar;
            string root = System.IO.Path.GetFullPath(baseFolder).TrimEnd(sep) + sep;
            string target = System.IO.Path.GetFullPath(di.FullName).TrimEnd(sep) + sep;
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
