/*
 * Maps an image URL to a file path under Config.LocalStoragePath, creating that path's directory
 * on disk as a side effect. It can also rename the file after a logical file name. XImage calls
 * CombineUrl lazily for each of its three URLs.
 */
using System.IO;

namespace DRADELIN.Images.Dom.Utils
{
    public static class PathUtils
    {
        public static string CombineUrl(string url, string logicalFileName)
        {
            // Stays empty, and is returned empty, when url is null or empty or when no split point
            // past position 0 is found.
            string path = "";
            string ch = "https";
            if (url != null && url.StartsWith(ch))
            {
                url = "http" + url.Substring(ch.Length, url.Length - ch.Length);
            }
            if (!string.IsNullOrEmpty(url))
            {
                var index = url.IndexOf(Config.RootImagesFolderOnServer);
                // IndexOf returns 0 for an empty root folder name, and a match at position 0 is
                // rejected too, so both cases fall back to the last slash.
                if (index <= 0)
                {
                    index = url.LastIndexOf(@"/");
                }
                if (index > 0)
                {
                    path = url.Substring(index, url.Length - index);
                    if (!string.IsNullOrEmpty(Config.RootImagesFolderOnServer))
                    {
                        path = path.Replace(Config.RootImagesFolderOnServer, "");
                    }
                    path = path.Replace(@"/", @"\");
                    if (!path.StartsWith(@"\"))
                    {
                        path = @"\" + path;
                    }

                    path = Config.LocalStoragePath + path;
                    
                    if (!Directory.Exists(Path.GetDirectoryName(path)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                    }
                }
            }
            
            if(path!="" && !string.IsNullOrEmpty(logicalFileName))
            {
                string fileName = logicalFileName;
                string serverFileName = "";
                string filePath = "";

                var slashIndex = path.LastIndexOf("\\");
                if (slashIndex > 0)
                {
                    filePath = path.Substring(0, slashIndex+1);
                    serverFileName = path.Substring(slashIndex+1, path.Length - (slashIndex+1));
                
                    var dotIndex = fileName.LastIndexOf(".");
                    if (dotIndex > 0)
                    {
                        fileName = logicalFileName.Substring(0, dotIndex);
                    }

                    // Example: for the server file "xyz123.jpg" and the logical name "photo.png",
                    // ext is "xy" + ".jpg", so the file becomes "photo-xy.jpg" in the same folder.
                    var ext = serverFileName;
                    if (serverFileName.Length > 1)
                    {
                        ext = serverFileName.Substring(0, 2);
                        dotIndex = serverFileName.LastIndexOf(".");
                        if (dotIndex > 0)
                        {
                            ext += serverFileName.Substring(dotIndex, serverFileName.Length - dotIndex);
                        }
                    }
                    path = filePath + fileName + "-" + ext;
                }
            }
            
            return path;
        }
    }


}
