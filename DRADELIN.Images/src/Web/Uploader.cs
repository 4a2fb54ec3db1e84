/*
 * Uploads image files to the API at Config.ApiUrl as single-file multipart POSTs, and downloads
 * files from URLs to disk. Upload and both UploadImageAsync overloads build the same four query
 * parameters and pass the bytes to UploadFileEx or UploadFileExAsync. Those two return the raw
 * response text, or an empty string on any exception. The callers parse that text as an
 * UploadImagesServiceResponse and use its first Data item as the XImage result, optionally copying
 * the file to the LocalPath the server reports. Download, DownloadHttpRequest and DownloadAsync
 * each write a URL's content to a local file, and DownloadAsync picks its route by a config flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Images.Dom;
using DRADELIN.Images.Utils;
using DRADELIN.Images.Web.Dto;

namespace DRADELIN.Images.Web
{
    /// <summary>
    /// Every member is static and the class has no fields, so no state is shared between calls.
    /// </summary>
    public class Uploader
    {
        /// <summary>
        /// Sends the file at uploadfile as one multipart/form-data part and returns the response
        /// body as text. Any exception, from opening the file to reading the reply, yields an empty
        /// string, which Upload counts as a failed file.
        /// </summary>
        private static string UploadFileEx(string uploadfile, string url, string fileFormName, string contenttype, Dictionary<string, string> queryString, CookieContainer cookies)
        {
            try
            {
                if (fileFormName == null || fileFormName.Length == 0)
                {
                    fileFormName = "file";
                }

                if (contenttype == null || contenttype.Length == 0)
                {
                    contenttype = "application/octet-stream";
                }

                // Each pair is appended as key=value plus an ampersand, so operation=uploadV2 and
                // clientId=7 give "?operation=uploadV2&clientId=7&". A null dictionary appends
                // just "?".
                var queryStrings = "?";
                if (queryString != null)
                {
                    foreach (var key in queryString.Keys)
                    {
                        queryStrings += key + "=" + queryString[key] + "&";
                    }
                }

                Uri upUri = new Uri(url + queryStrings);

                // The boundary is ten dashes plus the current tick count in hex, so it differs per
                // call. It must match the one declared in ContentType for the server to split the
                // body.
                var boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                var webrequest = (HttpWebRequest)WebRequest.Create(upUri);
                webrequest.CookieContainer = cookies;
                webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
                webrequest.Method = "POST";

                // The part header holds the opening delimiter, Content-Disposition with the form
                // field and only the file-name part of the path, and the content type. A blank
                // line then separates it from the file bytes.
                var sb = new System.Text.StringBuilder();
                sb.Append("--");
                sb.Append(boundary);
                sb.Append("\r\n");
                sb.Append("Content-Disposition: form-data; name=\"");
                sb.Append(fileFormName);
                sb.Append("\"; filename=\"");
                sb.Append(Path.GetFileName(uploadfile));
                sb.Append("\"");
                sb.Append("\r\n");
                sb.Append("Content-Type: ");
                sb.Append(contenttype);
                sb.Append("\r\n");
                sb.Append("\r\n");

                string postHeader = sb.ToString();
                byte[] postHeaderBytes = System.Text.Encoding.UTF8.GetBytes(postHeader);
                // These bytes follow the file content: CRLF, two dashes, the boundary and CRLF.
                byte[] boundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                using FileStream fileStream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read);

                // ContentLength must equal the bytes actually written below. For example, a
                // 120-byte header, a 5000-byte file and a 40-byte trailer declare 5160.
                long length = postHeaderBytes.Length + fileStream.Length + boundaryBytes.Length;
                webrequest.ContentLength = length;

                using Stream requestStream = webrequest.GetRequestStream();
                requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
                // The buffer holds at most 4096 bytes but is never larger than the file. A
                // 1000-byte file goes in one read, and a 10000-byte file in reads of 4096, 4096
                // and 1808. An empty file gets a zero-length buffer, so Read returns 0 at once and
                // no content is written.
                var buffer = new byte[Math.Min(4096, (int)fileStream.Length)];
                int bytesRead = 0;

                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    requestStream.Write(buffer, 0, bytesRead);
                }
                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                // 20000 milliseconds, set before GetResponse so that it limits the wait for the
                // server's reply.
                webrequest.Timeout = 20000;
                using WebResponse responce = webrequest.GetResponse();
                using var s = responce.GetResponseStream();                
                using var sr = new StreamReader(s);
                var res = sr.ReadToEnd();
                responce.Close();
                return res;
            }
            catch (Exception ex)
            {
                ex.ToString();
                return "";
            }
        }

        /// <summary>
        /// Builds the same request as UploadFileEx but copies from a caller-supplied stream
        /// asynchronously under the cancellation token, using fileName as given for the part's
        /// filename. Any exception, cancellation included, returns an empty string.
        /// </summary>
        private static async Task<string> UploadFileExAsync(Stream stream, string fileName, string url, string fileFormName, string contenttype, Dictionary<string, string> queryString, CookieContainer cookies, CancellationToken ct)
        {
            try
            {
                if (string.IsNullOrEmpty(fileFormName))
                {
                    fileFormName = "file";
                }

                if (string.IsNullOrEmpty(contenttype))
                {
                    contenttype = "application/octet-stream";
                }
                

                string queryStrings = "?";
                if (queryString != null)
                {
                    queryStrings = queryString.Keys.Aggregate(queryStrings, (current, key) => current + $"{key}={queryString[key]}&");
                }

                var upUri = new Uri(url + queryStrings);
                

                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(upUri);
                webrequest.CookieContainer = cookies;
                webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
                webrequest.Method = "POST";

                var sb = new System.Text.StringBuilder();
                sb.Append("--");
                sb.Append(boundary);
                sb.Append("\r\n");
                sb.Append("Content-Disposition: form-data; name=\"");
                sb.Append(fileFormName);
                sb.Append("\"; filename=\"");
                sb.Append(fileName);
                sb.Append("\"");
                sb.Append("\r\n");
                sb.Append("Content-Type: ");
                sb.Append(contenttype);
                sb.Append("\r\n");
                sb.Append("\r\n");

                string postHeader = sb.ToString();
                byte[] postHeaderBytes = System.Text.Encoding.UTF8.GetBytes(postHeader);
                byte[] boundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
                

                // The declared length comes from stream.Length, so a stream without a length
                // throws here and the method returns an empty string.
                long length = postHeaderBytes.Length + stream.Length + boundaryBytes.Length;
                webrequest.ContentLength = length;

                Stream requestStream = webrequest.GetRequestStream();
                requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
                byte[] buffer = new byte[Math.Min(4096, (int)stream.Length)];
                int bytesRead = 0;

                while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, ct)) != 0)
                {
                    await requestStream.WriteAsync(buffer, 0, bytesRead, ct);
                }
                
                await requestStream.WriteAsync(boundaryBytes, 0, boundaryBytes.Length, ct);
                webrequest.Timeout = 20000;

                using (var responce = await webrequest.GetResponseAsync())
                using (var s = responce.GetResponseStream())
                using (var sr = new StreamReader(s))
                {
                    return await sr.ReadToEndAsync();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Uploads each path in turn and returns the XImage of every accepted file, collecting
        /// rejected paths into errorFiles. Paths that do not exist land in neither list, so results
        /// plus errors can number fewer than fileNames.
        /// </summary>
        public static List<XImage> Upload(string clientId, string objectType, string objectId, string[] fileNames, out string[] errorFiles)
        {
            var lstErrorFiles = new List<string>();
            var results = new List<XImage>();
            foreach (var fileName in fileNames)
            {
                var fi = new FileInfo(fileName);
                if (fi.Exists)
                {
                    var queryString = new Dictionary<string, string>
                    {
                        { "operation", "uploadV2" },
                        { "clientId", clientId },
                        { "objectType", objectType },
                        { "objectId", objectId }
                    };

                    string url = Config.ApiUrl;

                    // Empty form name and content type make UploadFileEx use "file" and
                    // application/octet-stream, and no cookie container is passed.
                    var response = UploadFileEx(fileName, url, "", "", queryString, null);
                    if (!string.IsNullOrEmpty(response))
                    {
                        try
                        {
                            var srvResponse = JsonConvert.DeserializeObject(response, typeof(UploadImagesServiceResponse)) as UploadImagesServiceResponse;
                            if (srvResponse == null)
                            {
                                lstErrorFiles.Add(fileName);
                                continue;
                            }
                            
                            // A file is accepted only if State is "1", Error is empty, Data has an
                            // item, and that first item has no FileError and a non-empty Url. Any
                            // further Data items are ignored.
                            if ("1" == srvResponse.State && string.IsNullOrEmpty(srvResponse.Error) && srvResponse.Data != null && 0 < srvResponse.Data.Count)
                            {
                                if (string.IsNullOrEmpty(srvResponse.Data[0].FileError) && !string.IsNullOrEmpty(srvResponse.Data[0].Url))
                                {
                                    // File.Copy does not overwrite, so an existing file at
                                    // LocalPath makes it throw. That and any other copy failure is
                                    // swallowed, and the image still counts as uploaded.
                                    if (!string.IsNullOrEmpty(srvResponse.Data[0].LocalPath))
                                    {
                                        try
                                        {
                                            File.Copy(fileName, srvResponse.Data[0].LocalPath);
                                        }
                                        catch
                                        {
                                            // ignoring
                                        }
                                    }
                                    results.Add(srvResponse.Data[0]);
                                }
                                else
                                {
                                    lstErrorFiles.Add(fileName);
                                }
                            }
                            else
                            {
                                lstErrorFiles.Add(fileName);
                            }
                        }
                        catch
                        {
                            // Malformed JSON or any other parse exception marks only this file as
                            // failed and lets the loop continue.
                            lstErrorFiles.Add(fileName);
                        }
                    }
                    else
                    {
                        lstErrorFiles.Add(fileName);
                    }
                }
            }

            errorFiles = lstErrorFiles.ToArray();

            return results;
        }

        /// <summary>
        /// Uploads one stream and returns the first XImage of an accepted response, or null when
        /// the request fails or the response is empty, unparseable or rejected. Only a null or
        /// unreadable stream throws.
        /// </summary>
        public static async Task<XImage> UploadImageAsync(string clientId, string objectType, string objectId, Stream stream, string fileName, bool copyLocal, CancellationToken ct)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (!stream.CanRead)
            {
                throw new ArgumentException(nameof(stream));
            }

            var queryString = new Dictionary<string, string>
            {
                { "operation", "uploadV2" },
                { "clientId", clientId },
                { "objectType", objectType },
                { "objectId", objectId }
            };

            string url = Config.ApiUrl;

            var response = await UploadFileExAsync(stream, fileName, url, "", "", queryString, null, ct);
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            try
            {
                var srvResponse = response.Deserialize<UploadImagesServiceResponse>(default(UploadImagesServiceResponse));
                if (srvResponse == null)
                {
                    return null;
                }
                
                // Uses the same acceptance rule as Upload: State "1", an empty Error and at least
                // one Data item, then a first item with no FileError and a Url.
                if ("1" != srvResponse.State || !string.IsNullOrEmpty(srvResponse.Error) || srvResponse.Data == null ||
                    0 >= srvResponse.Data.Count)
                {
                    return null;
                }

                var result = srvResponse.Data[0];

                if (!string.IsNullOrEmpty(result.FileError) || string.IsNullOrEmpty(result.Url))
                {
                    return null;
                }

                // The upload has already read the stream to its end, so the local copy needs a
                // seekable stream. Position is reset to 0 and the whole stream is written to
                // LocalPath, replacing any file there. Failures are swallowed, so the result is
                // returned whether or not the copy succeeded.
                if (copyLocal && !string.IsNullOrEmpty(result.LocalPath) && stream.CanSeek)
                {
                    try
                    {
                        stream.Position = 0;

                        using (var fileStream = new FileStream(result.LocalPath, FileMode.Create, FileAccess.Write))
                        {
                            await stream.CopyToAsync(fileStream, 4194304, ct);
                        }
                        
                        await fileName.FileCopyAsync(srvResponse.Data[0].LocalPath, ct);

                    }
                    catch
                    {
                        // ignoring
                    }
                }
                
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens filePath and hands the stream to the other overload, with only the file-name part
        /// as the uploaded name. The stream is disposed after the awaited call finishes. Any
        /// exception, including a missing file or the inner overload's argument checks, returns
        /// null.
        /// </summary>
        public static async Task<XImage> UploadImageAsync(string clientId, string objectType, string objectId, string filePath, bool copyLocal, CancellationToken ct)
        {
            try
            {

                var fileName = Path.GetFileName(filePath);

                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    return await UploadImageAsync(clientId, objectType, objectId, stream, fileName, copyLocal, ct);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true only when DownloadFile raised nothing and fileName exists afterwards. On an
        /// exception, error holds its message. A download that leaves no file returns false with
        /// error still empty.
        /// </summary>
        public static bool Download(string url, string fileName, out string error)
        {
            var result = false;
            error = "";

            try
            {
                var client = new ImagesWebClient();
                client.DownloadFile(url, fileName);

                if (File.Exists(fileName))
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Fetches uri with a GET and a fixed browser User-Agent, then copies the body into
        /// resultFilePath, which File.Create creates or truncates. It returns true once the loop
        /// ends, and any exception sets error to its message. Finally closes only what was opened,
        /// because a failure can occur before later objects exist.
        /// </summary>
        public static bool DownloadHttpRequest(Uri uri, string resultFilePath, out string error)
        {
            var result = false;
            error = "";
            HttpWebResponse response = null;
            Stream responseStream = null;
            Stream fstream = null;
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:48.0) Gecko/20100101 Firefox/48.0";
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "";
                httpWebRequest.ContentLength = 0;
                response = (HttpWebResponse)httpWebRequest.GetResponse();
                responseStream = response.GetResponseStream();
                fstream = File.Create(resultFilePath);
                var buffer = new byte[1024];
                int size;
                // Read returns 0 at the end of the body. Writing that empty chunk changes nothing,
                // and the loop then stops.
                do
                {
                    size = responseStream.Read(buffer, 0, buffer.Length);
                    fstream.Write(buffer, 0, size);
                } while (size > 0);

                result = true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                result = false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                if (responseStream != null)
                {
                    responseStream.Close();
                }
                if (fstream != null)
                {
                    fstream.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads url to fileName and throws on failure, where the other download methods report
        /// through return values. Any exception returned by ExceptionsEater.TryCallDefaultAsync is
        /// rethrown as a new Exception whose message adds the URL and local path.
        /// </summary>
        public static async Task DownloadAsync(string url, string fileName, CancellationToken ct)
        {
            var ex = await ExceptionsEater.TryCallDefaultAsync(async c =>
            {
                var client = new ImagesWebClient();

                var uri = new Uri(url);

                // The config flag selects the synchronous HttpWebRequest route. Its error string
                // becomes an exception, so both routes fail the same way.
                if (Config.UsingForDownloadHttpRequest)
                {
                    if (!DownloadHttpRequest(uri, fileName, out string downloadError))
                    {
                        throw new Exception(downloadError);
                    }
                }
                else
                {
                    await client.DownloadFileTaskAsync(uri, fileName);
                }

                // Both routes must leave a file at fileName, and a missing file is raised as
                // FileNotFoundException.
                if (!File.Exists(fileName))
                {
                    throw new FileNotFoundException("Файл не существует");
                }
            }, ct);

            if (ex != null)
            {
                throw new Exception($"{ex.Message}\nURL: {url}\nLocal Path: {fileName}");
            }
        }
    }
}
