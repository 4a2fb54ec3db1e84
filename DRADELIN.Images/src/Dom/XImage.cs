/*
 * A JSON-serialized image record holding an id, three URLs (full, s, m), the original name, the
 * MIME type and folder data. Local disk paths for each URL are derived lazily through
 * PathUtils.CombineUrl and cached in private fields. The file type comes from the MIME type.
 * Runtime flags marked JsonIgnore are not serialized.
 */
using System;
using System.CodeDom;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.MimeTypes;
using DRADELIN.Images.Dom.Utils;

namespace DRADELIN.Images.Dom
{
    [Serializable]
    public class XImage
    {
        [JsonProperty("fileId")]
        public string FileId { get; set; } = "";

        [JsonProperty("fileError")]
        public string FileError { get; set; } = "";

        [JsonProperty("url")]
        public string Url { get; set; } = "";

        [JsonProperty("originalName")]
        public string OriginalName { get; set; } = "";

        [JsonProperty("MimeType")]
        public string MimeType { get; set; }

        [JsonProperty("surl")]
        public string Surl { get; set; } = "";

        [JsonProperty("murl")]
        public string Murl { get; set; } = "";

        [JsonProperty("folder")]
        public string Folder { get; set; } = "";

        /// <summary>
        /// IsFolder holds a string flag, with the default "0", not a bool.
        /// </summary>
        [JsonProperty("isFolder")]
        public string IsFolder { get; set; } = "0";

        [JsonIgnore]
        public FileTypes FileType
        {
            get { return MimeType == null ? FileTypes.Unknown : MimeType.ToFileType(); }
        }

        [JsonIgnore]
        public DocTypes DocType
        {
            get { return MimeType.ToDocType(); }
        }

        [JsonIgnore]
        public XImage Clone
        {
            get
            {
                // Only the serialized fields are copied, so the clone starts with empty path
                // caches and false runtime flags.
                return new XImage
                {
                    FileId = FileId,
                    FileError = FileError,
                    Url = Url,
                    Surl = Surl,
                    Murl = Murl,
                    OriginalName = OriginalName,
                    MimeType = MimeType,
                    Folder = Folder,
                    IsFolder = IsFolder
                };
            }
        }


        [JsonIgnore]
        public bool LocalChecked { get; set; }

        [JsonIgnore]
        public bool Rendered { get; set; }

        [JsonIgnore]
        public bool Broken { get; set; }

        [JsonIgnore]
        public string LocalPathSmall
        {
            get
            {
                // The cache is only filled once CombineUrl returns a non-empty result. Until then,
                // every read calls CombineUrl again, and each call may create directories. After
                // the cache is filled, later changes to Surl or OriginalName are not reflected.
                if (string.IsNullOrEmpty(_localPathSmall))
                {
                    _localPathSmall = PathUtils.CombineUrl(Surl, OriginalName);
                }
                // The replacement runs on every read, and its result is stored back into the
                // cache.
                _localPathSmall = _localPathSmall.Replace("?", "-");

                return _localPathSmall;
            }
        }

        [JsonIgnore]
        public string LocalPathMedium
        {
            get
            {
                if (string.IsNullOrEmpty(_localPathMedium))
                {
                    _localPathMedium = PathUtils.CombineUrl(Murl, OriginalName);
                }
                _localPathMedium = _localPathMedium.Replace("?", "-");
                return _localPathMedium;
            }
        }

        [JsonIgnore]
        public string LocalPath
        {
            get
            {
                if (string.IsNullOrEmpty(_localPath))
                {
                    _localPath = PathUtils.CombineUrl(Url, OriginalName);
                }

                _localPath = _localPath.Replace("?", "-");
                    return _localPath;
            }
        }

        [JsonIgnore]
        private string _localPathSmall = "";

        [JsonIgnore]
        private string _localPathMedium = "";

         [JsonIgnore]
        private string _localPath = "";

        
    }
}
