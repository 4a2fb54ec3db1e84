/*
 * Converts credit-report request objects to XML bytes, posts them over HTTP, and unwraps the CMS
 * (PKCS#7) signed reply into its embedded content bytes, which Deserialize or DeserializeAsync
 * then turn back into objects. ProductType always travels as windows-1251 XML through one shared
 * XmlSerializer; Request goes out as UTF-8 XML. In the async path the payload is signed with
 * CryptoTools.Sign before upload. Both request methods end the same way: decode the reply, check
 * its signature, and return the signed content.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DRADELIN.Services.Nbki.DataModel;
using DRADELIN.Services.Nbki.DataModel.SimpleModel.ModelsQBCH;

namespace DRADELIN.Services.Nbki
{
    public class Core
    {
        /// <summary>
        /// Built once for ProductType and shared by Serialize, SerializeAsync and the fallback
        /// branch of ReaderOf, so the costly serializer construction happens only once per Core.
        /// </summary>
        private XmlSerializer Serializer { get; } = new XmlSerializer(typeof(ProductType));

        private XmlSerializerNamespaces SerializerNamespaces { get; } = new XmlSerializerNamespaces();

        public Core()
        {
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from writing its
            // default xsi and xsd declarations on the root element.
            SerializerNamespaces.Add("", "");
        }

        /// <summary>
        /// Sends the XML unsigned, but the reply must be a CMS signed message: Decode throws if the
        /// bytes are anything else.
        /// </summary>
        public byte[] MakeRequest(Uri url, ProductType request)
        {
            var data = Serialize(request);
            byte[] response;
            using (WebClient webClient = new WebClient())
            {
                webClient.Headers["Content-Type"] = "text/xml; charset=windows-1251";
                // WebClient.Encoding only affects string-based calls; UploadData sends the already
                // encoded bytes unchanged.
                webClient.Encoding = Encoding.GetEncoding(1251);

                response = webClient.UploadData(url, data);
            }

            SignedCms cms = new SignedCms();
            cms.Decode(response);
            // The true argument verifies the signature only and skips validation of the signer's
            // certificate chain; a mismatch throws.
            cms.CheckSignature(true);

            // These are the signed payload bytes, ready for Deserialize<T>.
            return cms.ContentInfo.Content;
        }

        public byte[] Serialize(ProductType product)
        {
            using (var ms = new MemoryStream())
            {
                // Disposing the writer at the end of this block flushes its buffer into ms before
                // ToArray; ToArray still works even though the writer also closes the
                // MemoryStream.
                using (var tw = new StreamWriter(ms, global::System.Text.Encoding.GetEncoding(1251)))
                {
                    Serializer.Serialize(tw, product, SerializerNamespaces);
                }

                return ms.ToArray();
            }
        }

        private bool ValidateServerCertificate(object _, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            return false;
        }

        /// <summary>
        /// The request must be exactly ProductType or Request, because the comparison is on the
        /// exact type, so subclasses do not match. Any other type leaves data null.
        /// </summary>
        public async Task<byte[]> MakeRequestAsync(Uri url, object request, string certSerial, CancellationToken ct)
        {
            byte[] data = null;
            if (request.GetType() == typeof(ProductType))
            {
                data = await SerializeAsync((ProductType)request, ct);
            }
            else
            {
                if (request.GetType() == typeof(Request))
                {
                    data = await SerializeAsync((Request)request, ct);
                }
            }
            byte[] response = null;
            // This is a process-wide setting that affects every later connection made through
            // ServicePointManager, not just this call.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Sending happens only when a certificate serial is supplied.
            if (!string.IsNullOrEmpty(certSerial))
            {
                // URLs containing "icrs" go through a plain WebClient; all others go through
                // NbkiWebClient, which is built from the same serial.
                if (url.ToString().Contains("icrs"))
                {
                    using (WebClient webClient = new WebClient())
                    {
                        if (!string.IsNullOrEmpty(certSerial))
                        {
                            // The signed bytes replace the XML payload, and a copy is written to
                            // client.xml.p7s in the current working directory, overwriting it on
                            // each call.
                            data = CryptoTools.Sign(certSerial, data, false);
                            File.WriteAllBytes("client.xml.p7s", data);

                            webClient.Headers["Content-Type"] = "application/pkcs7";
                        }
                        else
                        {
                            webClient.Headers["Content-Type"] = "text/xml; charset=windows-1251";
                            webClient.Encoding = Encoding.GetEncoding(1251);
                        }

                        try
                        {
                            // The token only stops Task.Run from starting the work if it is
                            // already cancelled; an upload that has started is not cancelled by
                            // it.
                            response = await Task.Run(async () => await webClient.UploadDataTaskAsync(url, data), ct);
                        }
                        catch (Exception ex)
                        {
                            // The new exception carries only the original message text; the
                            // original type, stack trace and inner exception are not kept.
                            throw new Exception("Ошибка отправки запроса, оригинальный текст ошибки: " + ex.Message);
                        }
                    }
                }
                else
                {
                    try
                    {
                        using (WebClient webClient = new NbkiWebClient(certSerial))
                        {
                            // Signing happens inside the outer try, so a signing failure is also
                            // reported under the same prefixed message.
                            data = CryptoTools.Sign(certSerial, data, false);
                            File.WriteAllBytes("client.xml.p7s", data);
                            webClient.Headers["Content-Type"] = "application/pkcs7";

                            try
                            {
                                response = await Task.Run(async () => await webClient.UploadDataTaskAsync(url, data), ct);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Ошибка отправки запроса, оригинальный текст ошибки: " + ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An upload failure that has already been wrapped above reaches this catch
                        // and gets the same prefix a second time.
                        var message = ex.Message;
                        throw new Exception("Ошибка отправки запроса, оригинальный текст ошибки: " + ex.Message);
                    }
                }
            }

            // Same decode-and-verify sequence as MakeRequest, with each step pushed to the thread
            // pool.
            SignedCms cms = new SignedCms();
            await Task.Run(() => cms.Decode(response), ct);

            await Task.Run(() => cms.CheckSignature(true), ct);
            return cms.ContentInfo.Content;
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public T Deserialize<T>(byte[] product)
        {
            // For any T other than the two Response types, the shared ProductType serializer reads
            // the XML and the result is cast to T.
            var (serializer, encoding) = ReaderOf<T>();
            using (var stream = new MemoryStream(product))
            using (var tr = new StreamReader(stream, encoding))
            {
                // The StreamReader(Stream, Encoding) overload still detects a byte order mark, so
                // a BOM in the data overrides the encoding chosen by ReaderOf.
                var r = (T)serializer.Deserialize(tr);

                return r;
            }
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public async Task<T> DeserializeAsync<T>(byte[] product, CancellationToken ct)
        {
            var (serializer, encoding) = ReaderOf<T>();
            using (var stream = new MemoryStream(product))
            using (var tr = new StreamReader(stream, encoding))
            {
                var r = await Task.Run(() => (T)serializer.Deserialize(tr), ct);

                return r;
            }
        }

        /// <summary>
        /// The two Response types are read as UTF-8 with a new XmlSerializer on each call;
        /// everything else is read as windows-1251 with the shared one.
        /// </summary>
        private (XmlSerializer, Encoding) ReaderOf<T>() =>
            typeof(T) == typeof(DataModel.SimpleModel.ModelsQBCH.Response) || typeof(T) == typeof(DataModel.SimpleModel.ModelsQBCH.Old.Response)
                ? (new XmlSerializer(typeof(T)), Encoding.UTF8)
                : (Serializer, global::System.Text.Encoding.GetEncoding(1251));

        /// <summary>
        /// The two type checks are independent; a product that matches neither leaves ms empty, so
        /// the result is a zero-length array.
        /// </summary>
        public async Task<byte[]> SerializeAsync(object product, CancellationToken ct)
        {
            using (var ms = new MemoryStream())
            {
                if (product.GetType() == typeof(ProductType))
                {
                    using (var tw = new StreamWriter(ms, Encoding.GetEncoding(1251)))
                    {
                        await Task.Run(() => Serializer.Serialize(tw, product, SerializerNamespaces), ct);
                    }

                }
                if (product.GetType() == typeof(Request))
                {
                    // Encoding.UTF8 makes StreamWriter emit a UTF-8 byte order mark before the
                    // XML, unlike the windows-1251 branch.
                    using (var tw = new StreamWriter(ms, global::System.Text.Encoding.UTF8))
                    {
                        // These are local equivalents of SerializerNamespaces and Serializer,
                        // built for Request on every call.
                        XmlSerializerNamespaces spaces = new XmlSerializerNamespaces();
                        spaces.Add("", "");
                        XmlSerializer s = new XmlSerializer(typeof(Request));
                        await Task.Run(() => s.Serialize(tw, product, spaces), ct);
                    }
                }
                return await Task.Run(() => ms.ToArray(), ct);
            }
        }
    }
}
