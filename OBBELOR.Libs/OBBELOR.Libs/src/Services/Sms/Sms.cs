using System;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using OBBELOR.Libs.SimpleHttp;

namespace OBBELOR.Libs.Services.Sms
{
    /// <summary>
    /// Client of the sms.ru gateway (GET {BaseUrl}/sms/send with api_id, to, msg, from and
    /// json=1). BaseUrl is a setting.
    /// </summary>
    public class Sms
    {
        /// <summary>Address of the gateway, without a trailing slash.</summary>
        public static string BaseUrl = "https://sms.ru";

        private readonly string _apiKey;

        public Sms(string apiKey)
        {
            _apiKey = apiKey;
        }

        /// <summary>
        /// Sends text to phone from sender (the account's default sender when empty). Returns the
        /// id the gateway gave the message. When the request fails, or the gateway does not
        /// accept the message, it returns null and httpErrorDescription tells why (for a refusal,
        /// "status_code: status_text" of the gateway).
        /// </summary>
        public string Send(string phone, string text, string sender, out string httpErrorDescription)
        {
            httpErrorDescription = null;
            var url = BaseUrl.TrimEnd('/') + "/sms/send?api_id=" + HttpUtility.UrlEncode(_apiKey ?? "", Encoding.UTF8)
                + "&to=" + HttpUtility.UrlEncode(phone ?? "", Encoding.UTF8)
                + "&msg=" + HttpUtility.UrlEncode(text ?? "", Encoding.UTF8)
                + "&json=1";
            if (!String.IsNullOrEmpty(sender))
                url += "&from=" + HttpUtility.UrlEncode(sender, Encoding.UTF8);

            var request = new SimpleRequest(url, HttpMetod.GET);
            var response = request.Execute(null, Encoding.UTF8);
            if (response == null)
            {
                httpErrorDescription = request.OriginalError ?? "нет ответа sms.ru";
                return null;
            }

            JObject reply;
            try
            {
                reply = JObject.Parse(response.ResultHtml ?? "");
            }
            catch (Exception ex)
            {
                httpErrorDescription = "ответ sms.ru не разобран: " + ex.Message;
                return null;
            }

            // The whole request and then the message to the one number must both be "OK".
            var refusal = Refusal(reply);
            if (refusal != null)
            {
                httpErrorDescription = refusal;
                return null;
            }
            var messages = reply["sms"] as JObject;
            JObject message = null;
            if (messages != null)
            {
                foreach (var pair in messages)
                {
                    message = pair.Value as JObject;
                    break;
                }
            }
            if (message == null)
            {
                httpErrorDescription = "в ответе sms.ru нет сообщения";
                return null;
            }
            refusal = Refusal(message);
            if (refusal != null)
            {
                httpErrorDescription = refusal;
                return null;
            }
            return (string)message["sms_id"];
        }

        private static string Refusal(JObject part)
        {
            if (String.Equals((string)part["status"], "OK", StringComparison.OrdinalIgnoreCase))
                return null;
            return (string)part["status_code"] + ": " + (string)part["status_text"];
        }
    }
}
