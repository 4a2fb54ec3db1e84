/*
 * Sends a payout to a card through an HTTP JSON API and waits for its outcome. ProcessPayment
 * builds a PaymentRequest, signs it through GetSignedContent with either a SHA-256 key hash or an
 * RSA certificate signature, chosen at construction, and posts it. It then polls the order status
 * until GetStatus reports a final state, an error arrives, or ten attempts run out. The call
 * blocks its thread with one-minute sleeps between polls.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Json;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Threading;
using DRADELIN.Base.Common.Utils.String;
using DRADELIN.Services.PaymentServices.AlphaKvell.Models;
using DRADELIN.Services.PaymentServices.Acquirinq.AlphaKvellAcquiring;
using DRADELIN.Services.PaymentServices.Acquirinq.AlphaKvellAcquiring.Models;

namespace DRADELIN.Services.PaymentServices.AlphaKvell
{
    public class AlphaKvellTerminalService
    {
        private string _apiKey = "";
        private string _secret = "";
        private string _certSerial = "";
        private bool _signByKey = false;
        private string _payoutKey = "";
        /// <summary>
        /// Address of the service; a setting, so that a run can point it at another host.
        /// </summary>
        public static string ServiceUrl = "https://api.pay.kvell.group";

        /// <summary>
        /// Copied from ServiceUrl when the instance is built, so changing ServiceUrl later affects
        /// only instances created afterward.
        /// </summary>
        private string _baseUrl = ServiceUrl;
        private string _baseUrlStage = "https://api.pay.stage.kvell.group";

        public AlphaKvellTerminalService(string apiKey, string secret, string certSerial, bool signByKey, string payoutKey = "")
        {
            _apiKey = apiKey;
            _secret = secret;
            _certSerial = certSerial;
            _signByKey = signByKey;
            _payoutKey = payoutKey;
        }

        /// <summary>
        /// Signs the UTF-8 bytes with the RSA private key of the certificate CryptoTools finds for
        /// _certSerial, using SHA-256 and PKCS#1 v1.5 padding, and returns Base64. Any failure is
        /// rethrown as a plain Exception keeping only the cause's message.
        /// </summary>
        private string SignData(string data)
        {
            string sign = null;
            try
            {
                RSA rsa = CryptoTools.GetSignerCert(_certSerial).GetRSAPrivateKey();

                byte[] bytedata = Encoding.UTF8.GetBytes(data);
                sign = Convert.ToBase64String(rsa.SignData(bytedata, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка подписи запроса: " + e.Message);
            }

            return sign;
        }

        /// <summary>
        /// Returns the digest as 64 lowercase hex characters; the x2 format pads each byte, so byte
        /// 0x0A becomes "0a" and not "a".
        /// </summary>
        public static string ComputeSha256Hash(string rawData)
        {
            // Create a SHA256   
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string   
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
        /// <summary>
        /// Picks the X-Signature value for the payout post: with _signByKey, the hex SHA-256 of
        /// apiKey + JSON + payoutKey; otherwise the RSA signature of JSON + secret. The JSON must
        /// be the exact string sent as the body, or the signature won't match it.
        /// </summary>
        private string GetSignedContent(string requestJson)
        {
            string content = "";
            if (_signByKey)
            {
                content = ComputeSha256Hash(_apiKey + requestJson + _payoutKey);
            }
            else
            {
                content = SignData(requestJson + _secret);
            }
            return content;
        }

        /// <summary>
        /// Sends the payout and blocks until a final status is known, returning the last status
        /// reply with Status set. Throws on an empty reply to the post, on an error in a status
        /// reply, or when ten polls pass without a final state.
        /// </summary>
        public PaymentResponseOrder ProcessPayment(string orderId, string cardNumber, int amounInKop,
            string description, int nds, string companyEmail, string clientFIO, string clientPhone, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            debugInfo = "ProcessPayment";
            originalRequest = "";
            originalResponse = "";

            var debugErrors = "";
            var orOriginalRequest = "";
            var orOriginalResponse = ""; 

            PaymentResponseOrder response = null;
            PaymentRequest request = new PaymentRequest()
            {
                Amount = amounInKop,
                CardNumber = cardNumber,
                TransactionId = orderId,
                Description = description,
                ExtraData = new AlphaKvellAcquiringMetadata()
                {
                    fio = clientFIO,
                    phone = clientPhone,
                    operation = Operations.Terminal
                },
                FiscalData = new FiscalData()
                {
                    Items = new List<FiscalItem>() { new FiscalItem()
                    {
                        // A single fiscal item whose price and sum both equal the whole amount.
                        Name = description,
                        Price = amounInKop,
                        Sum = amounInKop,
                        NDS = nds
                    } },
                    Client = new Client() { 
                        Phone = clientPhone
                    },
                    Company = new Company() { Email = companyEmail }
                }
            };

            var url = UriUtils.UriCombine(_baseUrl, "/v1/orders/account2card");

            var requestJson = JsonExtension.Serialize(request);

            var content = GetSignedContent(requestJson);

            var headers = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("X-Api-Key", _apiKey),
                new KeyValuePair<string, string>("X-Signature", content)
            };

            orOriginalRequest = url + "\r\nHeaders: X-Api-Key:" + _apiKey + ";X-Signature:" + content + "\r\n" + requestJson;

            SimpleRequest req = new SimpleRequest(url, HttpMetod.POST, null, -1, "application/json", headers);
            var res = req.Execute(requestJson);
            orOriginalResponse = req.OriginalResponse;

            // No body from the post ends the call here, before any polling; the message is the
            // transport exception's text if there was one, else OriginalError.
            if (string.IsNullOrEmpty(res?.ResultHtml))
            {
                throw new Exception(req.OriginalException != null ? req.OriginalException.Message : req.OriginalError);
            }
            var result = JsonExtension.Deserialize<PaymentResponse>(res.ResultHtml);


            // Status is read by GET /v1/orders/{orderId}; its signature is always the hash of
            // apiKey + orderId + secret, whichever mode _signByKey chose for the post.
            url = UriUtils.UriCombine(_baseUrl, "/v1/orders/" + orderId);
            content = ComputeSha256Hash( _apiKey + orderId + _secret);

            headers = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("X-Api-Key", _apiKey),
                new KeyValuePair<string, string>("X-Signature", content)
            };

            req = new SimpleRequest(url, HttpMetod.GET, null, -1, "application/json", headers);

            // Overwrites the record of the post, so originalRequest ends up describing the status
            // query.
            orOriginalRequest = url + "\r\nHeaders: X-Api-Key:" + _apiKey + ";X-Signature:" + content + "\r\n" + url;

            var done = false;
            // Up to ten polls a minute apart: if every reply says new or processing, the loop
            // sleeps ten times, about 600 seconds, reaches zero and fails with the attempt-limit
            // message.
            var sleepStepSeconds = 60;
            var currentCount = 10;
            var currentStatus = PaymentState.Unknown;
            var globalErrorMessage = "";

            while (!done)
            {
                if (currentCount == 0)
                {
                    globalErrorMessage = "Превышено количество попыток получения статуса платежа";
                    break;
                }

                res = req.Execute(null);

                // An empty reply still counts as an attempt; its error text is appended to
                // debugInfo, one line per failed poll.
                if (string.IsNullOrEmpty(res?.ResultHtml))
                {
                    debugErrors += (req.OriginalError ?? req.OriginalException?.Message) + "\r\n";

                    Thread.Sleep(sleepStepSeconds * 1000);
                    currentCount--;
                    continue;
                }

                orOriginalResponse = res.ResultHtml;

                response = JsonExtension.Deserialize<PaymentResponseOrder>(res.ResultHtml);

                // Any error_message stops polling at once, even if a status is present.
                if (!string.IsNullOrEmpty(response.ErrorMessage))
                {
                    globalErrorMessage = "Код ошибки: " + response.ErrorCode + ", " + response.ErrorMessage;
                    break;
                }
      
                // Statuses GetStatus doesn't know map to Unknown, which is treated as final and
                // returned, not retried.
                currentStatus = GetStatus(response.StatusString);

                if (currentStatus == PaymentState.Processing || currentStatus == PaymentState.New)
                {
                    currentCount--;
                    Thread.Sleep(sleepStepSeconds * 1000);
                }
                else
                {
                    // Status is set only here; canceled, refunded and other final non-success
                    // states come back as a normal return, so the caller must inspect Status.
                    response.Status = currentStatus;
                    done = true;
                }
            }
        
            debugInfo = debugErrors;

            // Out values are written before the throw below; since out parameters alias the
            // caller's variables, a caller that catches still sees them.
            originalRequest = orOriginalRequest;
            originalResponse = orOriginalResponse;

            if (!string.IsNullOrEmpty(globalErrorMessage))
            {
                throw new Exception(globalErrorMessage);
            }

            return response;
        }

        /// <summary>
        /// Maps the API's lowercase status words by exact, case-sensitive match; null or any other
        /// text gives Unknown.
        /// </summary>
        private static PaymentState GetStatus(string status)
        {
            var result = PaymentState.Unknown;
            switch (status)
            {
                case "new":
                    result = PaymentState.New;
                    break;
                case "processing":
                    result = PaymentState.Processing;
                    break;
                case "canceled":
                    result = PaymentState.Canceled;
                    break;
                case "completed":
                    result = PaymentState.Completed;
                    break;
                case "refunded":
                    result = PaymentState.Refunded;
                    break;
                case "part_refunded":
                    result = PaymentState.PartRefunded;
                    break;
                case "reversed":
                    result = PaymentState.Reversed;
                    break;
                case "part_reversed":
                    result = PaymentState.PartReversed;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads a PEM file with BouncyCastle and converts its RSA private key to a .NET RSA.
        /// Returns null when the PEM object isn't read as a key pair or its private half isn't an
        /// RSA key with CRT parameters.
        /// </summary>
        private static RSA ReadPrivateKeyFromPemFile(string pemFilePath)
        {
            using (StreamReader sr = File.OpenText(pemFilePath))
            {
                AsymmetricCipherKeyPair keyPair = new PemReader(sr)
                    .ReadObject() as AsymmetricCipherKeyPair;
                if (keyPair != null)
                {
                    RsaPrivateCrtKeyParameters key = keyPair.Private as RsaPrivateCrtKeyParameters;
                    if (key != null)
                    {
                        return DotNetUtilities.ToRSA(key); 
                    }
                }
                return null;
            }
        }
    }
}
