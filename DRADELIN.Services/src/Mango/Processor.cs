using System;
using System.Collections.Generic;
using OBBELOR.Libs.SimpleHttp;

namespace DRADELIN.Services.Mango
{
    /// <summary>
    /// Sends the program's deals to the call-tracking widget.
    /// </summary>
    public static class Processor
    {
        public static bool ConfigReady()
        {
            return !string.IsNullOrEmpty(Config.ApiUrl) && !string.IsNullOrEmpty(Config.Token) && !string.IsNullOrEmpty(Config.WidgetId);
        }

        /// <summary>
        /// Posts the deals (a JSON list) for the widget, with the key in the Authorization
        /// header. A refused or failed post throws with the service's answer.
        /// </summary>
        public static void SendData(string json, out string response)
        {
            var url = Config.ApiUrl.TrimEnd('/') + "/" + Uri.EscapeDataString(Config.WidgetId ?? "") + "/deals";
            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", "Bearer " + Config.Token)
            };
            var request = new SimpleRequest(url, HttpMetod.JsonPost, null, 60000, "application/json", headers);
            var result = request.Execute(json);
            if (result == null)
            {
                response = request.OriginalResponse ?? "";
                throw new Exception("Mango: " + request.OriginalError + (string.IsNullOrEmpty(response) ? "" : ": " + response));
            }
            response = result.ResultHtml;
        }
    }
}
