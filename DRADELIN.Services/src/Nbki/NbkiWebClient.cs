/*
 * A WebClient whose requests carry client certificates matching a given serial number from the
 * current user's personal store. GetWebRequest searches the store again on each request, so a
 * certificate added later is picked up without a new client.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace DRADELIN.Services.Nbki
{

    public class NbkiWebClient : WebClient
    {
        private string _certSerial { get; set; }

        public NbkiWebClient(string certSerial)
        {
            _certSerial = certSerial;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindBySerialNumber, _certSerial, false);

            // With no match, this throws before the request is built, so nothing is sent without a
            // certificate.
            if (certificates.Count == 0)
                throw new Exception($"Ошибка сертификата для запроса НБКИ: сертификат с серийным номером {_certSerial} не найден");

            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
            request.ClientCertificates.AddRange(certificates);
            return request;
        }
    }
}
