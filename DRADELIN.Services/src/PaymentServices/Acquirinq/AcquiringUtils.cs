/*
 * Turns each provider's metadata object into a JSON string with default Newtonsoft settings and
 * reads a raw request body as text. The overloads differ only in parameter type, so the caller's
 * static type picks which one runs, and all produce output the same way.
 */
using Newtonsoft.Json;
using System.IO;
using System.Text;

namespace DRADELIN.Services.PaymentServices.Acquirinq
{
    public static class AcquiringUtils
    {
        public static string ToJson(DRADELIN.Services.PaymentServices.Acquirinq.UkassaAcquiring.UkassaMetadata metadata)
        {
            return JsonConvert.SerializeObject(metadata);
        }

        public static string ToJson(DRADELIN.Services.PaymentServices.Acquirinq.CloudpaymentAcquirinq.CloudpaymentMetadata metadata)
        {
            return JsonConvert.SerializeObject(metadata);
        }
        public static string ToJson(DRADELIN.Services.PaymentServices.Acquirinq.TinkoffAcquiring.TinkofMetadata metadata)
        {
            return JsonConvert.SerializeObject(metadata);
        }

        public static string ToJson(DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring.MandarinMetadata metadata)
        {
            return JsonConvert.SerializeObject(metadata);
        }

        public static string ToJson(DRADELIN.Services.PaymentServices.Acquirinq.AlphaKvellAcquiring.AlphaKvellAcquiringMetadata metadata)
        {
            return JsonConvert.SerializeObject(metadata);
        }

        public static string ToJson(DRADELIN.Services.PaymentServices.Acquirinq.MonetaAcquiring.MonetaMetadata metadata)
        {
            return JsonConvert.SerializeObject(metadata);
        }

        /// <summary>
        /// Returns an empty string without touching the stream when contentLength is zero or
        /// negative, so a body sent without a positive length is never read.
        /// </summary>
        public static string GetPostData(int contentLength, Stream inputStream)
        {
            string result = string.Empty;

            if (contentLength > 0)
            {
                // Disposing the reader and this using block closes the caller's stream, so it
                // can't be read again after this call.
                using (Stream s = inputStream)
                {
                    // Decodes as UTF-8 regardless of any charset the sender declared.
                    using (StreamReader sr = new StreamReader(s, Encoding.UTF8))
                    {
                        result = sr.ReadToEnd();
                    }
                }
            }

            return result;
        }
    }
}
