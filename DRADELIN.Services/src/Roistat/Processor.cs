/*
 * Posts lists of statuses, orders and clients to Roistat project methods, with the address, key
 * and project read from the static Config. All three public senders go through Execute, which
 * serializes the list, posts it with the key in the Api-key header and returns only when the reply
 * is a JSON object whose status is "success"; any other outcome throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBBELOR.Libs.SimpleHttp;

namespace DRADELIN.Services.Roistat
{
    /// <summary>
    /// Sends statuses, orders and clients to the project's Roistat account. Each call posts a
    /// JSON list to a project method; an answer other than {"status":"success"} throws with the
    /// service's own error text, and the exchange is left in the out parameters.
    /// </summary>
    public static class Processor
    {
        /// <summary>
        /// Checks only the key and the project; ApiUrl is taken as set.
        /// </summary>
        public static bool RoistatConfigReady()
        {
            return !string.IsNullOrEmpty(Config.ApiToken) && !string.IsNullOrEmpty(Config.ApiProjectId);
        }

        public static void UploadStatuses(List<StatusInfo> statuses, out string result)
        {
            Execute("project/set-statuses", statuses, out result, out _);
        }

        public static void AddOrders(List<OrderInfo> orders, out string responseText, out string requestText)
        {
            Execute("project/add-orders", orders, out responseText, out requestText);
        }

        public static void AddClients(IEnumerable<ClientInfo> clients, out string responseText, out string requestText)
        {
            // ToList enumerates the clients once and serializes them as a JSON array.
            Execute("project/clients/import", clients.ToList(), out responseText, out requestText);
        }

        private static void Execute(string method, object data, out string responseText, out string requestText)
        {
            var url = Config.ApiUrl.TrimEnd('/') + "/" + method + "?project=" + Uri.EscapeDataString(Config.ApiProjectId ?? "");
            requestText = JsonConvert.SerializeObject(data);

            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Api-key", Config.ApiToken ?? "")
            };
            var request = new SimpleRequest(url, HttpMetod.JsonPost, null, 60000, "application/json", headers);
            var response = request.Execute(requestText);
            // With no response object, the raw reply still reaches the caller and the error text.
            responseText = response != null ? response.ResultHtml : request.OriginalResponse;

            JObject answer = null;
            // A reply that is not JSON leaves answer null, which leads to the throw below.
            try
            {
                answer = string.IsNullOrEmpty(responseText) ? null : JObject.Parse(responseText);
            }
            catch (JsonException)
            {
            }

            if ((string)answer?["status"] == "success")
                return;

            // Error text is taken from "error", then "message", then the transport error when
            // there was no response, else the raw reply.
            var error = (string)answer?["error"] ?? (string)answer?["message"];
            if (string.IsNullOrEmpty(error))
                error = response == null ? request.OriginalError : "ответ сервиса не распознан: " + responseText;
            throw new Exception("Roistat " + method + ": " + error);
        }
    }
}
