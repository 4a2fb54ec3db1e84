/*
 * Runs the image uploader and the images.ashx handler in one process, with a per-instance temp
 * folder as web root. The constructor finds a free port, starts an HttpListener served by a
 * background loop, and points the image Config at it. Serve passes each images.ashx request
 * through ListenerWorkerRequest into an HttpContext, so the handler sees the verb, headers, query
 * and body as it would under a web host, and its output is copied back. Other paths are read as
 * files from the root. Dispose closes the listener, which ends the loop, and deletes the folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using DRADELIN.Images;
using DRADELIN.Images.Web;
using DRADELIN.Images.Web.Dto;
using Newtonsoft.Json;
using Xunit;

namespace Back.Tests.Images
{
    /// <summary>
    /// The image client (Uploader) against the images.ashx handler. An HttpListener on 127.0.0.1 hands
    /// requests of images.ashx to the handler, with a temporary folder as web root, and serves other
    /// GETs from that folder, as the web server does with static files.
    /// </summary>
    public class ImagesServiceTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "images-" + Guid.NewGuid().ToString("N"));
        private readonly string _url;

        public ImagesServiceTests()
        {
            Directory.CreateDirectory(_root);
            // What the web host gives the handler's MapPath: the application's virtual path.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");

            // Port 0 lets the system pick a free port. The probe is stopped at once so the
            // HttpListener can take that port for its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            // The thread is a background one, so a loop blocked in GetContext does not keep the
            // test process alive.
            new Thread(Serve) { IsBackground = true }.Start();

            // The client's Config is static. FileTheServerDoesNotTakeIsAnErrorFile points it at
            // another URL, and each new instance's constructor sets it back here.
            Config.Init(_url + "images.ashx", Path.Combine(_root, "local"), "/images/", false);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // Closing the listener makes GetContext throw, and that is how the loop stops.
                try { ctx = _listener.GetContext(); } catch { return; }
                try
                {
                    byte[] body;
                    string path = ctx.Request.Url.AbsolutePath;
                    if (path == "/images.ashx")
                    {
                        // The body is read in full first because ListenerWorkerRequest hands it to
                        // ASP.NET as already preloaded.
                        var ms = new MemoryStream();
                        ctx.Request.InputStream.CopyTo(ms);
                        var wr = new ListenerWorkerRequest(ctx.Request, ms.ToArray(), _root);
                        var context = new HttpContext(wr);
                        new ImagesHandler().ProcessRequest(context);
                        // Flush pushes the buffered response through SendResponseFromMemory into
                        // wr.Output, which is then written back as the listener's body.
                        context.Response.Flush();
                        body = wr.Output.ToArray();
                    }
                    else
                    {
                        // Any other path is a static file under the root, such as an uploaded
                        // image or its small copy. A missing file falls into the catch and becomes
                        // a 500.
                        body = File.ReadAllBytes(Path.Combine(_root, path.TrimStart('/')));
                    }
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    // The exception is printed so a handler failure shows in the test output, and
                    // the 500 status lets the client see the request as failed.
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
            Directory.Delete(_root, true);
        }

        private string Picture(string name, int width, int height)
        {
            string file = Path.Combine(_root, name);
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.SetPixel(1, 1, Color.Red);
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }

        [Fact]
        public void UploadsTwoListsThemAndDownloadsOne()
        {
            string first = Picture("first.png", 640, 480), second = Picture("second.png", 64, 48);

            string[] errorFiles;
            // Client id, object type and object id make up the folder images/7/car/42/ that every
            // returned URL starts with.
            var images = Uploader.Upload("7", "car", "42", new[] { first, second }, out errorFiles);

            Assert.Empty(errorFiles);
            // The upload has let go of its files.
            using (new FileStream(first, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            Assert.Equal(2, images.Count);
            Assert.All(images, i => Assert.StartsWith(_url + "images/7/car/42/", i.Url));

            // The list is asked of the handler separately, so the match shows the stored set
            // agrees with what the upload returned. Both sides are sorted because the order is not
            // compared.
            var list = JsonConvert.DeserializeObject<GetImagesUrlsResponse>(new ImagesWebClient().DownloadString(
                _url + "images.ashx?operation=getImageUrls&clientId=7&objectType=car&objectId=42"));
            Assert.Equal("1", list.State);
            Assert.Equal(images.Select(i => i.Url).OrderBy(u => u), list.Data.Urls.OrderBy(u => u));

            string copy = Path.Combine(_root, "copy.png"), small = Path.Combine(_root, "small.jpeg");
            string error;
            // On failure Download returns false and fills error, which is passed as the assert's
            // message.
            Assert.True(Uploader.Download(images[0].Url, copy, out error), error);
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(copy));
            // Surl is the URL of the small copy.
            Assert.True(Uploader.Download(images[0].Surl, small, out error), error);
            using (var image = Image.FromFile(small))
            {
                // 640x480 fitted into the default small size 128x96.
                Assert.Equal(new Size(128, 96), image.Size);
            }
        }

        [Fact]
        public void FileThatIsNoImageIsRefused()
        {
            // Text saved under a .png name: the extension alone does not make the file an image.
            string fake = Path.Combine(_root, "fake.png");
            File.WriteAllText(fake, "no picture");

            string[] errorFiles;
            var images = Uploader.Upload("7", "car", "43", new[] { fake }, out errorFiles);

            // A refused file is reported in errorFiles, not thrown.
            Assert.Empty(images);
            Assert.Equal(new[] { fake }, errorFiles);
        }

        [Fact]
        public void FileTheServerDoesNotTakeIsAnErrorFile()
        {
            string picture = Picture("lost.png", 64, 48);
            // No file named missing.ashx exists under the root, so the listener's file branch
            // fails and answers 500, and the upload sees the server refuse the file.
            Config.Init(_url + "missing.ashx", Path.Combine(_root, "local"), "/images/", false);

            string[] errorFiles;
            var images = Uploader.Upload("7", "car", "44", new[] { picture }, out errorFiles);

            Assert.Empty(images);
            Assert.Equal(new[] { picture }, errorFiles);
        }

        [Fact]
        public void OlderUploadMakesSmallAndMediumCopies()
        {
            string picture = Picture("old.png", 640, 480);

            // The older upload form: WebClient.UploadFile sends a multipart POST that carries only
            // a client id, and the reply comes back in the old response shape.
            var reply = JsonConvert.DeserializeObject<UploadImagesServiceResponseOld>(System.Text.Encoding.UTF8.GetString(
                new WebClient().UploadFile(_url + "images.ashx?operation=upload&clientId=9", picture)));

            var image = Assert.Single(reply.Data);
            Assert.Equal("", image.fileError);
            // The copies go under images/<client>/s and images/<client>/m, named by fileId with a
            // size suffix.
            Assert.True(File.Exists(Path.Combine(_root, "images", "9", "s", image.fileId + "_small.png")));
            Assert.True(File.Exists(Path.Combine(_root, "images", "9", "m", image.fileId + "_medium.png")));
        }

        /// <summary>
        /// A request taken by the HttpListener, given to ASP.NET as the web host would give it.
        /// </summary>
        private class ListenerWorkerRequest : SimpleWorkerRequest
        {
            private readonly HttpListenerRequest _request;
            private readonly byte[] _body;
            private readonly string _root;
            /// <summary>
            /// Collects what ASP.NET sends through SendResponseFromMemory; Serve copies it to the
            /// listener's response.
            /// </summary>
            public readonly MemoryStream Output = new MemoryStream();

            /// <summary>
            /// The base gets "/" as the application path, the root as the physical path, and the
            /// page and query without their leading "/" and "?". The writer is TextWriter.Null
            /// because output goes to Output instead.
            /// </summary>
            public ListenerWorkerRequest(HttpListenerRequest request, byte[] body, string root)
                : base("/", root, request.Url.AbsolutePath.TrimStart('/'), request.Url.Query.TrimStart('?'), TextWriter.Null)
            {
                _request = request;
                _body = body;
                _root = root;
            }

            public override string GetHttpVerbName() { return _request.HttpMethod; }
            public override string GetKnownRequestHeader(int index) { return _request.Headers[GetKnownRequestHeaderName(index)]; }
            public override string GetUnknownRequestHeader(string name) { return _request.Headers[name]; }
            public override byte[] GetPreloadedEntityBody() { return _body; }
            /// <summary>
            /// With the whole body marked as preloaded, ASP.NET takes the request body only from
            /// GetPreloadedEntityBody.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            /// <summary>
            /// Virtual paths map onto the temp root, so the files the handler saves under /images/
            /// land in the test folder.
            /// </summary>
            public override string MapPath(string virtualPath) { return Path.Combine(_root, virtualPath.TrimStart('/')); }
            public override string GetServerName() { return _request.Url.Host; }
            public override int GetLocalPort() { return _request.Url.Port; }
            public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
        }
    }
}
