/*
 * Talks to a remote payment service with form-encoded HTTP posts, signing each request through an
 * external driver program that writes its output to a file. Each public operation builds a
 * parameter dictionary in its matching *_GetDictValues method, passes it to Execute, and
 * deserializes the JSON reply. Execute calls GetSign, which runs the driver and reads its file
 * with ReadSignResult, and then GetPostParams, which joins the entries and signature into the
 * body. ProcessPayment chains Init, Payment and repeated GetState calls, blocking the calling
 * thread until a finished status or about ten minutes of planned waits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;

using OBBELOR.Libs.SimpleHttp;

using Newtonsoft.Json;

using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Services.PaymentServices.TinkoffE2C
{
    /// <summary>
    /// Instances keep only the two constructor values; each call builds its own dictionary and
    /// request.
    /// </summary>
    public class TinkoffE2CService: ITinkoffE2CService
    {
        public string Pass { get; private set; } = "";
        public string TerminalKey { get; private set; } = "";

        public TinkoffE2CService(string terminalKey, string pass)
        {
            this.TerminalKey = terminalKey;
            this.Pass = pass;
        }


        /// <summary>
        /// Address of the service; a setting, so that a run can point it at another host.
        /// </summary>
        public static string ServiceUrl = "https://securepay.tinkoff.ru/e2c/";

        /// <summary>
        /// Reads the static ServiceUrl on each call, so a change to it applies to every instance
        /// from the next request on.
        /// </summary>
        public string BaseUrl => ServiceUrl;
        /// <summary>
        /// Execute has already turned an unsuccessful reply into an exception, so only a successful
        /// reply reaches the deserializer.
        /// </summary>
        public AddCardResultRespone AddCard(ClientInfo clientInfo, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            Dictionary<string, string> dict = AddCard_GetDictValues(clientInfo);

            string result = this.Execute("AddCard", dict, out originalRequest, out originalResponse, out debugInfo);
            return JsonConvert.DeserializeObject(result, typeof(AddCardResultRespone)) as AddCardResultRespone;
        }
        public System.Collections.Generic.Dictionary<string, string> GetCardList_GetDictValues(ClientInfo clientInfo)
        {
            Dictionary<string, string> dict =
                new Dictionary<string, string>()
                    {{"TerminalKey", this.TerminalKey}, {"CustomerKey", clientInfo.CustomerKey}};
            return dict;
        }
        /// <summary>
        /// CheckType is fixed to HOLD for every card added through this class.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> AddCard_GetDictValues(ClientInfo clientInfo)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>()
            {
                { "TerminalKey", this.TerminalKey },
                { "CustomerKey", clientInfo.CustomerKey },
                { "CheckType", "HOLD" }
            };
            return dict;
        }
        /// <summary>
        /// Email and Phone are added only when non-empty, so a client with neither sends just the
        /// two keys, and the set of keys changes what the driver signs.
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
            return dict;
        }
        /// <summary>
        /// Amount is in kopecks and is sent as the integer's text: 150 rubles arrives as 15000 and
        /// goes out as "15000".
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> InitPaymentSession_GetDictValues(ClientInfo clientInfo, string orderId, string cardId, int amountInKop)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>()
            {
                { "TerminalKey", this.TerminalKey },
                { "CustomerKey", clientInfo.CustomerKey },
                { "OrderId", orderId },
                { "CardId", cardId },
                { "Amount", amountInKop.ToString() },
            };
            return dict;
        }
        /// <summary>
        /// The reply carries the PaymentId that Payment and GetPaymentState later send back, so
        /// this call must come first.
        /// </summary>
        public InitSessionResultRespone InitPaymentSession(ClientInfo clientInfo, string orderId, string cardId, int amounInKop, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            Dictionary<string, string> dict = InitPaymentSession_GetDictValues(clientInfo, orderId, cardId, amounInKop);

            string result = this.Execute("Init", dict, out originalRequest, out originalResponse, out debugInfo);
            return JsonConvert.DeserializeObject(result, typeof(InitSessionResultRespone)) as InitSessionResultRespone;
        }
        public System.Collections.Generic.Dictionary<string, string> Payment_GetDictValues(ClientInfo clientInfo, InitSessionResultRespone paymentInfo)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>()
            {
                { "TerminalKey", this.TerminalKey },
                { "PaymentId", paymentInfo.PaymentId }
            };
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
            Dictionary<string, string> dict = new Dictionary<string, string>()
            {
                { "TerminalKey", this.TerminalKey },
                { "PaymentId", paymentInfo.PaymentId }
            };
            return dict;
        }
        /// <summary>
        /// Sends the same two keys as Payment but calls GetState, so it only reads the current
        /// status and can be repeated, as ProcessPayment does while polling.
        /// </summary>
        public PaymentResultRespone GetPaymentState(ClientInfo clientInfo, InitSessionResultRespone paymentInfo, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            Dictionary<string, string> dict = GetPaymentState_GetDictValues(clientInfo, paymentInfo);
            string result = this.Execute("GetState", dict, out originalRequest, out originalResponse, out debugInfo);
            return JsonConvert.DeserializeObject(result, typeof(PaymentResultRespone)) as PaymentResultRespone;
        }
        /// <summary>
        /// The list reply is a JSON array, which Execute returns without its Success check because
        /// the text starts with "[".
        /// </summary>
        public List<CardInfo> GetCardList(ClientInfo clientInfo, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            Dictionary<string, string> dict = GetCardList_GetDictValues(clientInfo);
            string result = this.Execute("GetCardList", dict, out originalRequest, out originalResponse, out debugInfo);
            return JsonConvert.DeserializeObject(result, typeof(List<CardInfo>)) as List<CardInfo>;
        }
        /// <summary>
        /// Returns only the CustomerKey echoed by the service, and treats an empty key as a failure
        /// even when Execute accepted the reply.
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
        /// Runs a full payment: Init, then Payment unless Init reports REJECTED, then GetState
        /// polls until Utils.IsPaymentProcessFinishedState says the status is final or the waiting
        /// budget is spent. The out values end up describing the last call made, not the whole
        /// sequence.
        /// </summary>
        public PaymentResultRespone ProcessPayment(ClientInfo clientInfo, string orderId, string cardId, int amounInKop, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            PaymentResultRespone paymentResult = null;
            debugInfo = "ProcessPayment";
            originalRequest = "";
            originalResponse = "";

            InitSessionResultRespone initResult = this.InitPaymentSession(clientInfo, orderId, cardId, amounInKop, out originalRequest, out originalResponse, out debugInfo);
            if (initResult.PaymentStatus != PaymentStatuses.REJECTED)
            {
                PaymentResultRespone pr = this.Payment(clientInfo, initResult, out originalRequest, out originalResponse, out debugInfo);

                // waitingCounter sums planned sleep seconds, not wall time: if every poll
                // succeeds, 60 polls of 10 s fill the 600; if every poll fails, only 10 polls of
                // 60 s do. When the budget runs out, the last polled result is returned even if it
                // is not final.
                int waitingCounter = 0;
                while (waitingCounter < 600)
                {
                    // Before the first poll paymentResult is null, so the Init status decides;
                    // after that the last polled status does.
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
                        // A failing status call does not end the loop; the code treats a non-null
                        // exception from TryCallDefault as a failed check. Locals take the out
                        // values because a lambda cannot capture the method's own out parameters.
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
                            // After a failed check, a placeholder result is built from the Payment
                            // reply with Status "UNKNOWN" and Success false, and the caller gets
                            // it if time runs out.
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

                            // Failed checks and UNKNOWN statuses back off to 60 seconds; any other
                            // unfinished status waits 10.
                            waitingSeconds = 60;
                        }
                        else
                        {
                            if (paymentResult.PaymentStatus == PaymentStatuses.UNKNOWN)
                            {
                                waitingSeconds = 60;
                            }
                        }

                        waitingCounter += waitingSeconds;
                        // Thread.Sleep blocks the caller for each wait, so a full run holds the
                        // thread for about ten minutes plus the time of the calls.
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
        /// Builds the body from every dictionary entry in enumeration order, followed by
        /// DigestValue, SignatureValue and X509SerialNumber. Values are URL-encoded when urlEncode
        /// is true; Execute passes false only to log readable values.
        /// </summary>
        protected string GetPostParams(Dictionary<string, string> dict, string sign, string hash, string certNumberHEX, bool urlEncode)
        {
            // The certificate number arrives as hex text with spaces allowed and is sent in
            // decimal: "0A 1F" becomes "0A1F", then 2591. HexNumber parsing reads a first digit of
            // 8 to F as a sign bit, so the text must start with 0 to 7 to stay positive.
            BigInteger b = BigInteger.Parse(certNumberHEX.Replace(" ", "").Trim(), System.Globalization.NumberStyles.HexNumber);

            string p = "";
            foreach (string key in dict.Keys)
            {
                if (p.Length > 0)
                {
                    p += "&";
                }
                p += key + "=" + (urlEncode ? System.Web.HttpUtility.UrlEncode(dict[key]) : dict[key]);
            }
            p += "&DigestValue=" + (urlEncode ? System.Web.HttpUtility.UrlEncode(hash) : hash);
            p += "&SignatureValue=" + (urlEncode ? System.Web.HttpUtility.UrlEncode(sign) : sign);
            p += "&X509SerialNumber=" + (urlEncode ? System.Web.HttpUtility.UrlEncode(b.ToString()) : b.ToString());

            return p;
        }
        /// <summary>
        /// Shared path for every operation: sign, build the body, POST it as a form, and return the
        /// raw reply text. A reply that is not a JSON array is read as a ResultResponse and throws
        /// with the service's message, code and details when Success is false.
        /// </summary>
        private string Execute(string execUrl, Dictionary<string, string> dict, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            debugInfo = execUrl;
            originalRequest = "";
            originalResponse = "";
            string url = this.BaseUrl + execUrl;


            string base64Hash = "";
            string certNumber = "";

            // Signing must come first because the body carries the digest, signature and
            // certificate number that GetSign returns.
            string base64Sign = GetSign(dict, out base64Hash, out certNumber);
            string dataStr = GetPostParams(dict, base64Sign, base64Hash, certNumber, true);

            // out parameters write straight to the caller's variables, so a caller that catches a
            // later exception still sees what was posted.
            originalRequest = dataStr;

            var request = new SimpleRequest(url, HttpMetod.POST, null, 10000, "application/x-www-form-urlencoded", null, "", "", false, null, null);
            var response = request.Execute(dataStr);
            if (response != null)
            {
                originalResponse = response.ResultHtml;

                if (originalResponse.StartsWith("[") == false)
                {
                    ResultResponse resultResponse = JsonConvert.DeserializeObject(response.ResultHtml, typeof(ResultResponse)) as ResultResponse;
                    if (!resultResponse.Success)
                    {
                        string msg = resultResponse.Message + " (код:" + resultResponse.ErrorCode + "):" + resultResponse.Details;
                        // debugInfo gains the signature, digest, certificate number and both the
                        // encoded and plain bodies before the throw, so the caller's variable
                        // keeps them.
                        debugInfo += ":sign:" + base64Sign;
                        debugInfo += ":hash:" + base64Hash;
                        debugInfo += ":cert:" + certNumber;
                        debugInfo += ":post:" + dataStr;
                        debugInfo += ":vals:" + GetPostParams(dict, base64Sign, base64Hash, certNumber, false);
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

        /// <summary>
        /// Reads the driver's result file: the first line is returned, the second goes to
        /// base64Hash and the third to certNumber, with later lines ignored and missing ones left
        /// as "". Errors are returned through exception instead of thrown, so GetSign decides what
        /// each one means.
        /// </summary>
        protected string ReadSignResult(out string base64Hash, out string certNumber, out Exception exception)
        {
            string sign = "";
            base64Hash = "";
            certNumber = "";
            exception = null;

            string path = @"C:\certs\KPDriver\result.txt";
            try
            {

                StreamReader sr = new StreamReader(path);
                string line = null;
                int readLinesCounter = 0;
                while ((line = sr.ReadLine()) != null)
                {
                    switch (readLinesCounter)
                    {
                        case 0:
                            sign = line;
                            break;
                        case 1:
                            base64Hash = line;
                            break;
                        case 2:
                            certNumber = line;
                            break;
                    }

                    readLinesCounter++;
                }
                sr.Close();
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            return sign;
        }
        /// <summary>
        /// The dictionary becomes JSON, then base64 of its UTF-8 bytes, so it fits in one
        /// command-line argument: {"A":"1"} becomes eyJBIjoiMSJ9.
        /// </summary>
        public string GetBase64StringFromDict(Dictionary<string, string> dict)
        {
            string json = JsonConvert.SerializeObject(dict);
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
        }
        /// <summary>
        /// Runs the driver with the encoded parameters and maps its exit code. 0 means the result
        /// file holds the signature, digest and certificate number; 1 means the file's first line
        /// is an error text. 5 and 6 mean the driver could not write its result or its error,
        /// negative codes mean an unhandled driver exception, and any other code is reported with
        /// its number.
        /// </summary>
        protected string GetSign(Dictionary<string, string> dict, out string base64Hash, out string certNumber)
        {
            string sign = "";
            base64Hash = "";
            certNumber = "";


            string processName = @"C:\certs\KPDriver\KPDriver.exe";
            string arguments = GetBase64StringFromDict(dict);
            var startInfo = new System.Diagnostics.ProcessStartInfo(processName, arguments);


            System.Diagnostics.Process p = System.Diagnostics.Process.Start(startInfo);

            // WaitForExit returns after at most 5000 ms; HasExited then tells a finished driver
            // from one still running, which is killed and reported as a timeout.
            p.WaitForExit(5000);
            if (p.HasExited == true)
            {
                int resultEnumInt = p.ExitCode;
                switch (resultEnumInt)
                {
                    case 0: //подпись успешно создана
                        {

                            Exception exception;
                            sign = this.ReadSignResult(out base64Hash, out certNumber, out exception);
                            if (exception != null)
                            {
                                throw new Exception("ошибка чтения результата подписи: " + exception.Message);
                            }
                            sign = sign.Replace("\r", "").Replace("\n", "");
                            break;
                        }
                    case 1: //ошибка
                        {
                            Exception exception;
                            string errorCode = this.ReadSignResult(out base64Hash, out certNumber, out exception);
                            if (exception == null)
                            {
                                throw new Exception("ошибка создания подписи: " + errorCode);
                            }
                            else
                            {
                                throw new Exception("ошибка чтения ошибки создания подписи: " + exception.Message);
                            }
                        }
                    case 5:
                        {
                            throw new Exception("ошибка записи результата подписи");
                        }
                    case 6:
                        {
                            throw new Exception("ошибка записи ошибки создания подписи");
                        }
                    default:
                        {
                            if (p.ExitCode < 0)
                            {
                                throw new Exception("необработанное исключение в драйвере");
                            }
                            else
                            {
                                throw new Exception("неизвестный статус возврата: " + p.ExitCode);
                            }
                        }
                }
            }
            else
            {
                p.Kill();
                throw new Exception("превышено время ожидания драйвера");
            }
            return sign;
        }

    }
}
