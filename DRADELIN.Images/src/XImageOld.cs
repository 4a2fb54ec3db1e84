/*
 * Saves an uploaded image under a new GUID name, writes two scaled copies encoded as JPEG into "s"
 * and "m" subfolders, and records the public URLs of all three. Convert drives the work: it saves
 * the upload, loads it, and passes it to ResizeImage at the small size and then the medium size.
 * When a size is empty, Convert takes it from the request through GetDefaultResizedSize. fileError
 * holds the last failure, and state turns it into "0" or "1". The localPath properties map a
 * stored URL back to a disk path under Config.LocalStoragePath.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Web;
using Newtonsoft.Json;
using System.IO;
using System.Drawing.Imaging;

namespace DRADELIN.Images
{
    [Serializable]
    public class XImageOld 
    {
        /// <summary>
        /// These six fields make up the JSON form; the flags and cached paths below are marked
        /// JsonIgnore.
        /// </summary>
        public string fileId = "";
        public string fileError = "";
        public string url = "";
        public string surl = "";
        public string murl = "";
        public string originalName = "";
        
        [JsonIgnore]
        public bool localChecked = false;

        [JsonIgnore]
        public bool rendered = false;
        
        private string _localPath_Small = "";

        [JsonIgnore]
        public string localPath_Small
        {
            get
            {
                // The cache is an empty string, so when CombineUrl returns "" the path is
                // recomputed on every read.
                if (string.IsNullOrEmpty(_localPath_Small))
                    _localPath_Small = CombineUrl(surl);
                return _localPath_Small;
            }
        }

        private string _localPath_Medium = "";
        [JsonIgnore]
        public string localPath_Medium
        {
            get
            {
                if (string.IsNullOrEmpty(_localPath_Medium))
                    _localPath_Medium = CombineUrl(murl);
                return _localPath_Medium;
            }
        }

        protected string _localPath_Large = "";
        [JsonIgnore]
        public string localPath_Large
        {
            get
            {
                if (string.IsNullOrEmpty(_localPath_Large))
                    _localPath_Large = CombineUrl(url);
                return _localPath_Large;
            }
        }

        protected string CombineUrl (string url)
        {
            string result = "";
            if (!string.IsNullOrEmpty(url))
            {
                // Only a marker found after index 0 yields a path. With a marker of "/img/",
                // "site/img/s/x.jpg" becomes "\s\x.jpg" and is appended to the local storage path.
                int i = url.IndexOf(Config.RootImagesFolderOnServer);
                if (i > 0)
                {
                    result = url.Substring(i, url.Length - i);
                    // Replace removes every occurrence of the marker, not only the first.
                    result = result.Replace(Config.RootImagesFolderOnServer, "");
                    result = result.Replace("/", "\\");
                    if (!result.StartsWith("\\"))
                        result = "\\" + result;
                    result = Config.LocalStoragePath + result;
                    // Reading the property creates the target directory as a side effect.
                    if (!Directory.Exists(Path.GetDirectoryName(result)))
                        Directory.CreateDirectory(Path.GetDirectoryName(result));
                }
            }

            return result;
        }

        public void Convert(HttpContext context, HttpPostedFile file, DirectoryInfo di, string uploadUrl, Size smallSize, Size mediumSize)
        {
            this.fileError = "";
            // Every call assigns a new GUID, so repeated uploads of one file never share names.
            this.fileId = Guid.NewGuid().ToString();
            this.originalName = file.FileName;
            FileInfo fi = new FileInfo(file.FileName);
            // The upload's own name is used only for its extension; a name without one ends with
            // "ext empty".
            if (!String.IsNullOrEmpty(fi.Extension))
            {

                string fileName = this.fileId + fi.Extension;
                string fileNameSmall = this.fileId + "_small" + fi.Extension;
                string fileNameMedium = this.fileId + "_medium" + fi.Extension;

                fileName = Path.Combine(di.FullName, fileName);

                try
                {
                    file.SaveAs(fileName);
                    if (File.Exists(fileName))
                    {
                        using Image originalImage = Image.FromFile(fileName);
                        if(smallSize.IsEmpty)
                            smallSize = GetDefaultResizedSize(context, "smallSize");
                        // The out parameter overwrites fileError with "" on success, clearing any
                        // earlier message.
                        Image image = this.ResizeImage(originalImage, smallSize, true, out this.fileError);
                        if (image != null)
                        {
                            string subDirPath_Small = Path.Combine(di.FullName, "s");
                            if (!Directory.Exists(subDirPath_Small))
                                Directory.CreateDirectory(subDirPath_Small);
                            image.Save(Path.Combine(subDirPath_Small, fileNameSmall), ImageFormat.Jpeg);
                            image.Dispose();

                            if (mediumSize.IsEmpty)
                                mediumSize = GetDefaultResizedSize(context, "mediumSize");
                            image = this.ResizeImage(originalImage, mediumSize, true, out this.fileError);
                            if (image != null)
                            {
                                string subDirPath_Medium = Path.Combine(di.FullName, "m");
                                if (!Directory.Exists(subDirPath_Medium))
                                    Directory.CreateDirectory(subDirPath_Medium);
                                image.Save(Path.Combine(subDirPath_Medium, fileNameMedium), ImageFormat.Jpeg);
                                image.Dispose();

                                // All three URLs are set only when both resizes succeed. uploadUrl
                                // is concatenated directly, so it needs its trailing slash.
                                this.url = uploadUrl + this.fileId + fi.Extension;
                                this.surl = uploadUrl + "s/" + fileNameSmall;
                                this.murl = uploadUrl + "m/" + fileNameMedium;
                            }
                            else
                            {
                                this.fileError = "resize error (medium): " + this.fileError;
                            }
                        }
                        else
                        {
                            this.fileError = "resize error (small): " + this.fileError;
                        }
                    }
                    else
                    {
                        this.fileError = "result file not exists";
                    }
                }
                catch (Exception exc)
                {
                    // Files already written before the exception stay on disk, and no URLs are
                    // set.
                    this.fileError = exc.Message;
                }
            }
            else
            {
                this.fileError = "ext empty";
            }
        }

		protected Size GetDefaultResizedSize(HttpContext context, string tagName)
		{
            int w = 0, h = 0;
			Size defaultSize = Size.Empty;

			switch (tagName)
			{
				case "smallSize":
					defaultSize = new Size(128, 96);
					break;
				case "mediumSize":
					defaultSize = new Size(256, 192);
					break;
				default:
					defaultSize = new Size(128, 96);
					break;
			}


            // A value such as "300x200" gives 300×200. "300x0", "300" or non-numbers keep the
            // default. Only a lowercase x splits, and empty pieces are dropped, so "300xx200" also
            // parses.
            string smallSize = context.Request[tagName];
            if (!String.IsNullOrEmpty(smallSize))
            {
                string[] propertySizeArray = smallSize.Split(new char[] { 'x' }, StringSplitOptions.RemoveEmptyEntries);
                if (propertySizeArray.Length == 2 && int.TryParse(propertySizeArray[0], out w) && w > 0 && int.TryParse(propertySizeArray[1], out h) && h > 0)
                {
                    defaultSize = new Size(w, h);
                }
            }

			return defaultSize;
		}

        protected Image ResizeImage(Image image, Size size, bool preserveAspectRatio, out string error)
        {
            Image newImage = null;
            error = "";
            try
            {
                int width;
                int height;
                if (preserveAspectRatio)
                {
                    int originalWidth = image.Width;
                    int originalHeight = image.Height;
                    float percentWidth = (float)size.Width / (float)originalWidth;
                    float percentHeight = (float)size.Height / (float)originalHeight;
                    // The smaller ratio keeps both sides within the box. For example, 1000×500
                    // into 128×96 gives ratios 0.128 and 0.192, so the result is 128×64. Images
                    // smaller than the box are enlarged.
                    float percent = percentHeight < percentWidth ? percentHeight : percentWidth;
                    // The cast truncates. A side that reaches 0 makes the Bitmap constructor
                    // throw, and null is returned with that message.
                    width = (int)((float)originalWidth * percent);
                    height = (int)((float)originalHeight * percent);
                }
                else
                {
                    width = size.Width;
                    height = size.Height;

                }
                newImage = new Bitmap(width, height);
                using (Graphics graphics = Graphics.FromImage(newImage))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, 0, 0, width, height);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return newImage;
        }

        public string state
        {
            get
            {
                if (!String.IsNullOrEmpty(this.fileError))
                    return "0";
                return "1";
            }
        }

        /// <summary>
        /// Only the serialized fields are copied. The copy starts with both flags false and
        /// recomputes its local paths from the URLs.
        /// </summary>
        public XImageOld Clone()
        {
            return new XImageOld()
            {
                fileId = this.fileId,
                fileError = this.fileError,
                url = this.url,
                surl = this.surl,
                murl = this.murl,
                originalName = this.originalName
            };
        }
    }
}
