using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace DRADELIN.Services
{
    /// <summary>
    /// Signing with a certificate of the current user's personal store, found by its serial
    /// number (as NbkiWebClient finds the client certificate).
    /// </summary>
    public static class CryptoTools
    {
        /// <summary>
        /// The certificate with this serial that holds a private key, or null when there is none.
        /// </summary>
        public static X509Certificate2 GetSignerCert(string certSerial)
        {
            var serial = (certSerial ?? "").Replace(" ", "");
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (var cert in store.Certificates.Find(X509FindType.FindBySerialNumber, serial, false))
                {
                    if (cert.HasPrivateKey)
                        return cert;
                }
                return null;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// PKCS#7/CMS SignedData of data, signed with the certificate of certSerial; detached
        /// leaves the data out of the signature.
        /// </summary>
        public static byte[] Sign(string certSerial, byte[] data, bool detached)
        {
            var cert = GetSignerCert(certSerial);
            if (cert == null)
                throw new Exception("Сертификат с закрытым ключом не найден. Серийный номер: " + certSerial);

            var cms = new SignedCms(new ContentInfo(data), detached);
            cms.ComputeSignature(new CmsSigner(cert));
            return cms.Encode();
        }
    }
}
