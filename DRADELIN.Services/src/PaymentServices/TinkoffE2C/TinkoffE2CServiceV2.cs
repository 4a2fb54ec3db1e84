/*
 * Talks to a remote payment service like TinkoffE2CService, but signs requests in process and
 * posts JSON. Each *_GetDictValues method fills a parameter dictionary and ends with
 * AddCryptoParams, which hashes the values, signs the hash with a certificate's RSA key and adds
 * three signature entries. Execute serializes that dictionary, posts it, and returns the reply
 * text for the public methods to deserialize. ProcessPayment chains Init, Payment and GetState
 * polling, and throws when a poll reports rejection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using OBBELOR.Libs.SimpleHttp;

using Newtonsoft.Json;

using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Services.PaymentServices.TinkoffE2C
{
    /// <summary>
    /// Besides the terminal key, keeps the certificate serial, which both selects the signing
    /// certificate and is sent as X509SerialNumber.
    /// </summary>
    public class TinkoffE2CServiceV2: ITinkoffE2CService
    {
        public string Pass { get; private set; } = "";
        public string TerminalKey { get; private set; } = "";
        public string CertSerial { get; private set; } = "";

        public TinkoffE2CServiceV2(string terminalKey, string pass, string certSerial)
        {
            this.TerminalKey = terminalKey;
            this.Pass = pass;
            this.CertSerial = certSerial;
        }


        /// <summary>
        /// Address of the service; a setting, so that a run can point it at another host.
        /// </summary>
        public static string ServiceUrl = "https://securepay.tinkoff.ru/e2c/v2/";

        public string BaseUrl => ServiceUrl;

        /// <summary>
        /// Signs a dictionary in place: values are joined with no separator in key order, hashed
        /// with SHA-256, and the hash is signed. Example: TerminalKey "T1" and PaymentId "42" sort
        /// as PaymentId, TerminalKey and give "42T1". Call it once per dictionary and after all
        /// other entries are added, since later entries are not covered and a second call fails on
        /// duplicate keys.
        /// </summary>
        private void AddCryptoParams(Dictionary<string, string> input)
        {
            var str = string.Concat(input.OrderBy(p => p.Key).ToList().Select(p => p.Value.ToString()));
            byte[] hash;
            using (SHA256 sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(str));
            }
            var digestValue = Convert.ToBase64String(hash);

            // A null certificate stops the call before anything is sent.
            var cert = CryptoTools.GetSignerCert(CertSerial);
            if (cert == null)
            {
                throw new Exception("Сертификат с закрытым ключом не найден. Серийный номер: " + CertSerial);
            }
            else
            {
                // GetRSAPrivateKey gives null when the certificate has no RSA private key, which
                // is reported separately; the using block disposes the key after signing.
                using (RSA rsaCsp = cert.GetRSAPrivateKey())
                {
                    if (rsaCsp == null)
                    {
                        throw new Exception("Не удалось получить экземпляр RSA.");
                    }
                    else
                    {
                        // SignData hashes its input itself, so the PKCS#1 signature is made over
                        // the SHA-256 digest bytes rather than over the joined string.
                        var signedData = hash;
                        var digestSignature =
                            rsaCsp.SignData(signedData, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                        var signatureValue = Convert.ToBase64String(digestSignature);

                        input.Add("DigestValue", digestValue);
                        input.Add("SignatureValue", signatureValue);
                        // The serial is sent as given with spaces removed, with no hex-to-decimal
                        // step as in TinkoffE2CService.GetPostParams.
                        input.Add("X509SerialNumber", CertSerial.Replace(" ", ""));
                    }
                }
            }
        }

        public System.Collections.Generic.Dictionary<string, string> AddCard_GetDictValues(ClientInfo clientInfo)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("TerminalKey", this.TerminalKey);
            dict.Add("CustomerKey", clientInfo.CustomerKey);
            dict.Add("CheckType", "HOLD");
            AddCryptoParams(dict);
            return dict;
        }
        public AddCardResultRespone AddCard(ClientInfo clientInfo, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            Dictionary<string, string> dict = AddCard_GetDictValues(clientInfo);

            string result = this.Execute("AddCard", dict, out originalRequest, out originalResponse, out debugInfo);
            return JsonConvert.DeserializeObject(result, typeof(AddCardResultRespone)) as AddCardResultRespone;
        }
        /// <summary>
        /// Unlike TinkoffE2CService's Init, CustomerKey is not sent; only the terminal, order, card
        /// and amount in kopecks (15000 for 150 rubles) are signed.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> InitPaymentSession_GetDictValues(ClientInfo clientInfo, string orderId, string cardId, int amountInKop)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("TerminalKey", this.TerminalKey);
            dict.Add("OrderId", orderId);
            dict.Add("CardId", cardId);
            dict.Add("Amount", amountInKop.ToString());
            AddCryptoParams(dict);
            return dict;
        }
        /// <summary>
        /// The reply's PaymentId feeds Payment and GetPaymentState, so this call must come first.
        /// </summary>
        public InitSessionResultRespone InitPaymentSession(ClientInfo clientInfo, string orderId, string cardId, int amounInKop, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            Dictionary<string, string> dict = InitPaymentSession_GetDictValues(clientInfo, orderId, cardId, amounInKop);

            string result = this.Execute("Init", dict, out originalRequest, out originalResponse, out debugInfo);
            return JsonConvert.DeserializeObject(result, typeof(InitSessionResultRespone)) as InitSessionResultRespone;
        }
        public System.Collections.Generic.Dictionary<string, string> Payment_GetDictValues(ClientInfo clientInfo, InitSessionResultRespone paymentInfo)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("TerminalKey", this.TerminalKey);
            dict.Add("PaymentId", paymentInfo.PaymentId);
            AddCryptoParams(dict);
            return dict;
        }
        public PaymentResultRespone Payment(ClientInfo clientInfo, InitSessionResultRespone paymentInfo, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            Dictionary<string, string> dict = Payment_GetDictValues(clientInfo, paymentInfo);
            string result = Execute("Payment", dict, out originalRequest, out originalResponse, out debugInfo);
            return JsonConvert.DeserializeObject(result, typeof(PaymentResultRespone)) as PaymentResultRespone;
        }
        public System.Collections.Generic.Dictionary<string, string> GetPaymentState_GetDictValues(ClientInfo clientInfo, InitSessionResultRespone paymentInfo)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("TerminalKey", this.TerminalKey);
            dict.Add("PaymentId", paymentInfo.PaymentId);
            AddCryptoParams(dict);
            return dict;
        }
        public PaymentResultRespone GetPaymentState(ClientInfo clientInfo, InitSessionResultRespone paymentInfo, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            Dictionary<string, string> dict = GetPaymentState_GetDictValues(clientInfo, paymentInfo);
            var result = Execute("GetState", dict, out originalRequest, out originalResponse, out debugInfo);
            return JsonConvert.DeserializeObject(result, typeof(PaymentResultRespone)) as PaymentResultRespone;
        }
        public System.Collections.Generic.Dictionary<string, string> GetCardList_GetDictValues(ClientInfo clientInfo)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("TerminalKey", this.TerminalKey);
            dict.Add("CustomerKey", clientInfo.CustomerKey);
            AddCryptoParams(dict);
            return dict;
        }
        public List<CardInfo> GetCardList(ClientInfo clientInfo, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            Dictionary<string, string> dict = GetCardList_GetDictValues(clientInfo);
            string result = this.Execute("GetCardList", dict, out originalRequest, out originalResponse, out debugInfo);
            return JsonConvert.DeserializeObject(result, typeof(List<CardInfo>)) as List<CardInfo>;
        }
        /// <summary>
        /// Email and Phone are added before signing, so whether they are present changes the joined
        /// string that is hashed.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> AddCustomer_GetDictValues(ClientInfo clientInfo)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("TerminalKey", this.TerminalKey);

            dict.Add("CustomerKey", clientInfo.CustomerKey);

            if (string.IsNullOrEmpty(clientInfo.Email) == false)
            {
                dict.Add("Email", clientInfo.Email);
            }

            if (string.IsNullOrEmpty(clientInfo.Phone) == false)
            {
                dict.Add("Phone", clientInfo.Phone);
            }
            AddCryptoParams(dict);
            return dict;
        }
        /// <summary>
        /// Returns only the CustomerKey, and throws when it is empty even though the service
        /// reported success.
        /// </summary>
        public string AddCustomer(ClientInfo clientInfo, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            Dictionary<string, string> dict = AddCustomer_GetDictValues(clientInfo);

            string result = this.Execute("AddCustomer", dict, out originalRequest, out originalResponse, out debugInfo);
            var customerReply = JsonConvert.DeserializeObject(result, typeof(AddCustomerResultRespone)) as AddCustomerResultRespone;
            if (string.IsNullOrEmpty(customerReply.CustomerKey))
            {
                throw new Exception("результат выполнения функции AddCustomer пуст");
            }

            return customerReply.CustomerKey;
        }
        /// <summary>
        /// Same sequence as TinkoffE2CService.ProcessPayment, except that a poll returning REJECTED
        /// throws at once with the Init reply's message instead of ending the loop.
        /// </summary>
        public PaymentResultRespone ProcessPayment(ClientInfo clientInfo, string orderId, string cardId, int amounInKop, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            PaymentResultRespone paymentResult = null;
            debugInfo = "ProcessPayment";
            originalRequest = "";
            originalResponse = "";
            string rejectReason = "";

            InitSessionResultRespone initResult = this.InitPaymentSession(clientInfo, orderId, cardId, amounInKop, out originalRequest, out originalResponse, out debugInfo);
            // The Init message is kept as the reason to report if a later poll shows rejection.
            rejectReason = initResult.Message;
            if (initResult.PaymentStatus != PaymentStatuses.REJECTED)
            {
                PaymentResultRespone pr = this.Payment(clientInfo, initResult, out originalRequest, out originalResponse, out debugInfo);

                int waitingCounter = 0;
                // The budget counts planned sleeps: 60 polls at 10 s, or 10 at 60 s when each
                // check fails or reports UNKNOWN.
                while (waitingCounter < 600)
                {
                    if (Utils.IsPaymentProcessFinishedState(paymentResult?.PaymentStatus ?? initResult.PaymentStatus))
                    {
                        break;
                    }
                    else
                    {
                        string localOriginalRequest = "";
                        string localOriginalResponse = "";
                        string localDebugInfo = "";
                        Exception exception = null;
                        // Locals take the out values because a lambda cannot capture the method's
                        // own out parameters; a non-null exception means the status check failed.
                        ExceptionsEater.TryCallDefault(
                                () =>
                                {
                                    paymentResult = this.GetPaymentState(clientInfo, initResult, out localOriginalRequest, out localOriginalResponse, out localDebugInfo);
                                }
                                , out exception
                            );
                        originalRequest = localOriginalRequest;
                        originalResponse = localOriginalResponse;
                        debugInfo = localDebugInfo;

                        int waitingSeconds = 10;
                        if (exception != null)
                        {
                            // A failed check becomes an UNKNOWN record built from the Payment
                            // reply, so polling goes on with a 60-second wait.
                            paymentResult = new PaymentResultRespone();
                            paymentResult.Amount = pr.Amount;
                            paymentResult.CustomerKey = pr.CustomerKey;
                            paymentResult.Description = pr.Description;
                            paymentResult.Details = pr.Details;
                            paymentResult.ErrorCode = "";
                            paymentResult.Message = "ошибка проверки статуса платежа: " + exception.Message;
                            paymentResult.OrderId = pr.OrderId;
                            paymentResult.PaymentId = pr.PaymentId;
                            paymentResult.Status = "UNKNOWN";
                            paymentResult.Success = false;
                            paymentResult.TerminalKey = pr.TerminalKey;

                            waitingSeconds = 60;
                        }
                        else
                        {
                            // A polled rejection throws before any sleep, so the loop's finished
                            // check never sees REJECTED from a poll.
                            if (paymentResult?.PaymentStatus == PaymentStatuses.REJECTED)
                            {
                                throw new Exception(rejectReason);
                            }

                            if (paymentResult.PaymentStatus == PaymentStatuses.UNKNOWN)
                            {
                                waitingSeconds = 60;
                            }
                        }

                        waitingCounter += waitingSeconds;
                        System.Threading.Thread.Sleep(waitingSeconds * 1000);
                    }
                }

                return paymentResult;
            }
            else
            {
                throw new Exception("платеж был отклонен банком");
            }
        }

        /// <summary>
        /// Serializes the signed dictionary as the JSON body, posts it, and returns the reply text;
        /// a non-array reply with Success false becomes an exception with the service's message,
        /// code and details.
        /// </summary>
        private string Execute(string execUrl, Dictionary<string, string> dict, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            debugInfo = execUrl;
            originalRequest = "";
            originalResponse = "";
            string url = this.BaseUrl + execUrl;


            string dataStr = dict.Serialize();

            var request = new SimpleRequest(url, HttpMetod.POST, null, 10000, "application/json", null, "", "", false, null, null);
            var response = request.Execute(dataStr);
            if (response != null)
            {
                originalResponse = response.ResultHtml;

                // Array replies, such as the card list, have no Success field and are returned
                // unchecked.
                if (originalResponse.StartsWith("[") == false)
                {
                    ResultResponse resultResponse = JsonConvert.DeserializeObject(response.ResultHtml, typeof(ResultResponse)) as ResultResponse;
                    if (!resultResponse.Success)
                    {
                        string msg = resultResponse.Message + " (код:" + resultResponse.ErrorCode + "):" + resultResponse.Details;
                        // These lookups need the three keys that AddCryptoParams adds; a
                        // dictionary without them would fail here with KeyNotFoundException
                        // instead of the service error.
                        debugInfo += ":sign:" + dict["SignatureValue"];
                        debugInfo += ":hash:" + dict["DigestValue"];
                        debugInfo += ":cert:" + dict["X509SerialNumber"];
                        debugInfo += ":post:" + dataStr;
                        throw new Exception(msg);
                    }

                    return response.ResultHtml;
                }
                else
                {
                    return originalResponse; 
                }
            }
            else
            {
                // With no response object, whatever the request recorded is kept in
                // originalResponse before throwing.
                originalResponse = request.OriginalResponse;
                throw new Exception("ответ от сервиса не получен");
            }
        }


    }
}
