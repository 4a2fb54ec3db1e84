/*
 * A WebClient that attaches a client certificate to every request and records the last status code
 * and any error body. The certificate is looked up by serial number in the local machine's
 * personal store.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace DRADELIN.Base.Integration.PaymentOrders.TBank
{
    public class TBankWebClient : WebClient
    {
        private string _certSerial { get; set; }

        public HttpStatusCode ResponseStatus { get; private set; }

        public TBankWebClient(string certSerial)
        {
            _certSerial = certSerial;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

            store.Open(OpenFlags.ReadOnly);

            // The serial is normalised as in TBankService, with spaces removed, so values copied
            // with spaces still match. A missing certificate throws before any request is made.
            var cert = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(cert1 => cert1.SerialNumber.Equals(_certSerial.Replace(" ", "").ToUpper(), StringComparison.InvariantCultureIgnoreCase));
            if (cert == null)
            {
                throw new Exception($"Ошибка сертификата для запроса в ТБанк: сертификат с серийным номером {_certSerial} не найден");
            }

            // The base request is cast to HttpWebRequest, which holds for http and https
            // addresses.
            var request = (HttpWebRequest)base.GetWebRequest(address);

            request.ClientCertificates.Add(cert);

            return request;
        }

        public string OriginalResponse { get; private set; }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = null;
            try
            {
                var webresponse = base.GetWebResponse(request);

                // Set only on success. After a WebException it keeps whatever value the previous
                // response left.
                ResponseStatus = ((HttpWebResponse)webresponse).StatusCode;

                response = webresponse;
            }
            catch (WebException e)
            {
                // The error body is read into OriginalResponse before rethrowing, so a caller that
                // catches the exception can still inspect what the server sent.
                if (e.Response != null)
                {
                    using (var stream = e.Response.GetResponseStream())
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        this.OriginalResponse = reader.ReadToEnd();
                    }
                }

                throw e;
            }


            return response;
        }

    }
}
