/*
 * Sends a text message through one of several HTTP gateways behind the single
 * ISmsProvider.SendSms(phone, message, sender) contract. SmsProvidersService is the only public
 * way to obtain a provider, because every provider constructor is internal, and each constructor
 * rejects null or empty credentials. Most providers build a request URL or JSON body from the
 * stored credentials and encoded arguments, perform it, and test the body against a
 * gateway-specific success rule. A failing test throws, mostly SmsDeliveryFailedException;
 * otherwise the raw body is returned. Providers hold only their credentials, so sending never
 * changes an instance.
 */
using System;
using System.Text;
using System.Web;
using OBBELOR.Libs.Services.Sms;
using OBBELOR.Libs.SimpleHttp;
using DRADELIN.Base.Common.Utils.HashUtils;
using System.Collections.Generic;
using WelneLin.Libs;
using Newtonsoft.Json;

namespace SmsService
{
    /// <summary>
    /// Classifies a delivery failure; providers set Message when the gateway returned an empty
    /// body, and Unknown, as the first member, is the enum's zero value.
    /// </summary>
    public enum SmsDeliveryFailedCode
    {
        Unknown,
        Message
    }

    /// <summary>
    /// Contract shared by all providers: send one message and return the gateway's raw response
    /// text on success, with failure signalled by an exception rather than by the return value.
    /// </summary>
    public interface ISmsProvider
    {
        string SendSms(string phone, string message, string sender);
    }

    public class SmsIntelProvider : ISmsProvider
    {
        /// <summary>
        /// Format slots are login, password, URL-encoded message and URL-encoded phone, in that
        /// order; the field is public static and writable, so reassigning it changes the endpoint
        /// for every instance.
        /// </summary>
        public static string ServiceUrl = "https://lcab.smsint.ru/lcabApi/sendSms.php?login={0}&password={1}&txt={2}&to={3}";
        private string Login { get; }

        private string Password { get; }

        internal SmsIntelProvider(string login, string password)
        {
            if (String.IsNullOrEmpty(login)) throw new ArgumentNullException("login");
            if (String.IsNullOrEmpty(password)) throw new ArgumentNullException("password");

            Login = login;
            Password = password;
        }

        public string SendSms(string phone, string message, string sender)
        {
            // Message and phone are UTF-8 URL-encoded before insertion, while login and password
            // go into the query exactly as stored.
            var url = String.Format(ServiceUrl, Login, Password, HttpUtility.UrlEncode(message, Encoding.UTF8), HttpUtility.UrlEncode(phone, Encoding.UTF8));
            var result = HttpEngine.GetData(url);
            if (String.IsNullOrEmpty(result))
                throw new SmsDeliveryFailedException("string.IsNullOrEmpty(result)") { ErrorCode = SmsDeliveryFailedCode.Message };
            // Success is recognised only when the lowercased body contains the text "code":1; any
            // other body is thrown back whole as the exception message.
            if (!result.ToLowerInvariant().Contains("\"code\":1"))
                throw new SmsDeliveryFailedException(result);
            return result;
        }
    }

    public class SmsAeroProvider : ISmsProvider
    {
        public static string ServiceUrl = "https://gate.smsaero.ru/send/?type=3&user={0}&password={1}&to={2}&text={3}&from={4}";
        private string Login { get; }

        private string Password { get; }

        internal SmsAeroProvider(string login, string password)
        {
            if (String.IsNullOrEmpty(login)) throw new ArgumentNullException("login");
            if (String.IsNullOrEmpty(password)) throw new ArgumentNullException("password");

            Login = login;
            Password = password;
        }

        public string SendSms(string phone, string message, string sender)
        {
            // The password is passed through Md5Utils before it goes into the URL instead of being
            // sent as stored; phone, message and sender are UTF-8 URL-encoded and fill slots 2, 3
            // and 4.
            var url = String.Format(ServiceUrl, Login, Md5Utils.ComputeHashString(Encoding.UTF8.GetBytes(Password)), HttpUtility.UrlEncode(phone, Encoding.UTF8), HttpUtility.UrlEncode(message, Encoding.UTF8), HttpUtility.UrlEncode(sender, Encoding.UTF8));

            var result = HttpEngine.GetData(url);
            if (String.IsNullOrEmpty(result))
                throw new SmsDeliveryFailedException("string.IsNullOrEmpty(result)") { ErrorCode = SmsDeliveryFailedCode.Message };
            // The gateway's success marker is the word accepted anywhere in the body, matched
            // case-insensitively; otherwise the whole body becomes the exception message.
            if (!result.ToLowerInvariant().Contains("accepted"))
                throw new SmsDeliveryFailedException(result);
            return result;
        }
    }

    public class SmsCRuProvider : ISmsProvider
    {
        public static string ServiceUrl = "https://smsc.ru/sys/send.php?login={0}&psw={1}&phones={2}&mes={3}&sender={4}";
        private string Login { get; }

        private string Password { get; }

        internal SmsCRuProvider(string login, string password)
        {
            if (String.IsNullOrEmpty(login)) throw new ArgumentNullException("login");
            if (String.IsNullOrEmpty(password)) throw new ArgumentNullException("password");

            Login = login;
            Password = password;
        }

        public string SendSms(string phone, string message, string sender)
        {
            // Arguments are URL-encoded with code page 1251 rather than UTF-8, and the response is
            // decoded with the same code page below, so both directions must agree.
            var url = String.Format(ServiceUrl, Login, Password, HttpUtility.UrlEncode(phone, Encoding.GetEncoding(1251)), HttpUtility.UrlEncode(message, Encoding.GetEncoding(1251)), HttpUtility.UrlEncode(sender, Encoding.GetEncoding(1251)));
            string result = "";

            SimpleRequest request = new SimpleRequest(url, HttpMetod.GET, null);
            var response = request.Execute(null, Encoding.GetEncoding(1251));
            // A missing response object means the request itself failed, reported through
            // OriginalError; a non-OK HTTP status throws a plain Exception rather than
            // SmsDeliveryFailedException, so callers catching only the latter do not receive
            // transport or status errors.
            if (response != null && response.Response != null)
            {
                if (response.Response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    result = response.ResultHtml;
                }
                else
                {
                    throw new Exception(String.Concat("неизвестный статус ответа сервиса: ", response.Response.StatusCode));
                }
            }
            else
            {
                //не могли получить ответ
                throw new Exception("ответ сервиса NULL: " + request.OriginalError);
            }
            
            // An OK response can still carry a gateway error in its body, so any body beginning
            // with error, in any letter case, is treated as failure; an empty body passes this
            // check and is returned unchanged.
            if (result.ToLowerInvariant().StartsWith("error"))
            {
                throw new SmsDeliveryFailedException(result);
            }
            return result;
        }
    }


    public class SmsIbateleProvider : ISmsProvider
    {
        /// <summary>
        /// Placeholders are not in positional order: the Format call supplies phone as 2, message
        /// as 3 and sender as 4, so sender lands in sadr and phone in dadr.
        /// </summary>
        public static string ServiceUrl = "https://lk.ibatele.com/sendsms.php?user={0}&pwd={1}&sadr={4}&dadr={2}&text={3}";
        private string Login { get; }

        private string Password { get; }

        internal SmsIbateleProvider(string login, string password)
        {
            if (String.IsNullOrEmpty(login)) throw new ArgumentNullException("login");
            if (String.IsNullOrEmpty(password)) throw new ArgumentNullException("password");

            Login = login;
            Password = password;
        }

        public string SendSms(string phone, string message, string sender)
        {
            var url = String.Format(ServiceUrl, Login, Password, HttpUtility.UrlEncode(phone, Encoding.UTF8), HttpUtility.UrlEncode(message, Encoding.UTF8), HttpUtility.UrlEncode(sender, Encoding.UTF8));
            var result = HttpEngine.GetData(url);
            if (String.IsNullOrEmpty(result))
                throw new SmsDeliveryFailedException("string.IsNullOrEmpty(result)") { ErrorCode = SmsDeliveryFailedCode.Message };
            // The reply is read as comma-separated fields whose first field must parse as a
            // positive id. For example, a body of 12345,ok yields id 12345 and succeeds, while a
            // first field of 0 or a non-numeric one throws with the whole body as the message.
            var splitHed = result.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);


            long id = 0;
            if (splitHed.Length == 0 || !Int64.TryParse(splitHed[0], out id) || id <= 0)
                throw new SmsDeliveryFailedException(result);

            return result;
        }
    }

    /// <summary>
    /// Every factory method returns a new provider, and the constructors it calls throw
    /// ArgumentNullException for null or empty credentials or keys.
    /// </summary>
    public class SmsProvidersService
    {
        public ISmsProvider CreateSmsRuProvider(string apiKey)
        {
            return new SmsRuProvider(apiKey);
        }

        public ISmsProvider CreateBytehandProvider(string apiKey)
        {
            return new Bytehand.BytehandProvider(apiKey);
        }

        public ISmsProvider CreateSmsCRuProvider(string login, string password)
        {
            return new SmsCRuProvider(login, password);
        }

        public ISmsProvider CreateSmsAeroProvider(string login, string password)
        {
            return new SmsAeroProvider(login, password);
        }

        public ISmsProvider CreateSmsIntelProvider(string login, string password)
        {
            return new SmsIntelProvider(login, password);
        }

        public ISmsProvider CreateIbateleProvider(string login, string password)
        {
            return new SmsIbateleProvider(login, password);
        }
    }


    public class SmsRuProvider : ISmsProvider
    {
        private string ApiKey { get; }

        internal SmsRuProvider(string apiKey)
        {
            if (String.IsNullOrEmpty(apiKey)) throw new ArgumentNullException("apiKey");

            ApiKey = apiKey;
        }

        public string SendSms(string phone, string message, string sender)
        {
            // A new Sms client is built for each call from the stored key; the error reported
            // through httpErrorDescription is checked before the result, so it takes precedence
            // over an empty result.
            var sms = new Sms(ApiKey);
            string httpErrorDescription;
            var result = sms.Send(phone, message, sender, out httpErrorDescription);
            if (!String.IsNullOrEmpty(httpErrorDescription)) throw new SmsDeliveryFailedException(httpErrorDescription);
            if (string.IsNullOrEmpty(result)) throw new SmsDeliveryFailedException("string.IsNullOrEmpty(result)") { ErrorCode = SmsDeliveryFailedCode.Message };
            return result;
        }
    }
}

namespace SmsService.Bytehand
{
    internal class BytehandError
    {
        /// <summary>
        /// Shape of the JSON error body; every field defaults to an empty string so ToString still
        /// produces text when the JSON omits some of them.
        /// </summary>
        public string result { get; set; } = "";
        public string id { get; set; } = "";
        public string message { get; set; } = "";
        public string error { get; set; } = "";

        /// <summary>
        /// Formats as message (id, error); for example, message bad, id 7 and error x give bad (7,
        /// x).
        /// </summary>
        public override string ToString()
        {
            return $"{this.message} ({id}, {error})";
        }
    }

    public class BytehandOutput
    {
        public string result { get; set; } = "";
        public string id { get; set; } = "";
        public int count { get; set; }

        public bool IsSuccess
        {
            get
            {
                // Only the exact lowercase value created counts as success; any other value,
                // including the empty default when the JSON lacks result, is a failure.
                if (this.result != "created") return false;

                return true;
            }
        }
    }

    public class BytehandInput
    {
        public string sender { get; set; } = "";
        public string receiver { get; set; } = "";
        public string text { get; set; } = "";
    }

    public class BytehandProvider : ISmsProvider
    {
        private const string ServiceUrl = "https://api.bytehand.com/v2";
        /// <summary>
        /// Public static and writable; SendSms posts to whatever this holds at call time.
        /// </summary>
        public static string SendUrl = "https://api.bytehand.com/v2/sms/messages";
        private string ApiKey { get; }

        internal BytehandProvider(string apiKey)
        {
            if (String.IsNullOrEmpty(apiKey)) throw new ArgumentNullException("apiKey");

            ApiKey = apiKey;
        }

        public string SendSms(string phone, string message, string sender)
        {
            // The request body is the JSON of BytehandInput, mapping phone to receiver and message
            // to text.
            var str = JsonConvert.SerializeObject(new BytehandInput
            {
                sender = sender,
                text = message,
                receiver = phone
            });

            List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>();
            // The API key travels as an X-Service-Key pair handed to SimpleRequest together with
            // the JSON content type, not in the URL.
            args.Add(new KeyValuePair<string, string>("X-Service-Key", ApiKey));
            SimpleRequest request = new SimpleRequest(SendUrl, HttpMetod.POST, null, -1, "application/json;charset=UTF-8", args);
            var response = request.Execute(str, Encoding.UTF8);
            // A null response that still captured a body is parsed as BytehandError so the
            // exception carries the gateway's message, id and error; the catch converts this
            // throw, or any parse failure, into a SmsDeliveryFailedException with the same
            // message.
            if (response == null)
            {
                if(String.IsNullOrEmpty(request.OriginalResponse))
                    throw new SmsDeliveryFailedException("response is null, " + request.OriginalError);

                try
                {
                    throw new SmsDeliveryFailedException((JsonConvert.DeserializeObject(request.OriginalResponse, typeof(BytehandError)) as BytehandError).ToString());
                }
                catch (Exception ex)
                {
                    throw new SmsDeliveryFailedException(ex.Message);
                }
            }

            if (string.IsNullOrEmpty(response.ResultHtml))
                throw new SmsDeliveryFailedException("string.IsNullOrEmpty(result)") { ErrorCode = SmsDeliveryFailedCode.Message };

            // The catch also rewraps the failure thrown inside the try, so the caller receives
            // b.result as the message either way, while a parse failure surfaces its own message
            // instead.
            try
            {
                var b = JsonConvert.DeserializeObject(response.ResultHtml, typeof(BytehandOutput)) as BytehandOutput;
                if (!b.IsSuccess)
                    throw new SmsDeliveryFailedException(b.result);
            }
            catch (Exception ex)
            {
                throw new SmsDeliveryFailedException(ex.Message);
            }

            // Returns the raw JSON body rather than the parsed id or count.
            return response.ResultHtml;
        }
    }
}
