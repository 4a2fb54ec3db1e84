using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using OBBELOR.Libs.SimpleHttp;

namespace DRADELIN.Services.SmartAnalytics
{
    /// <summary>
    /// The SmartAnalytics account's REST methods the program uses: pipelines, statuses, custom
    /// fields, contacts and deals (leads or deals). Requests go to Config.ApiUrl with the account's
    /// login and password (basic authorization). A failed call throws with the server's error (a
    /// missing record gives its "(404)" text); the reply text is left in the out parameter.
    /// </summary>
    public static class Processor
    {
        public static bool SmartAnalyticsConfigReady()
        {
            return !string.IsNullOrEmpty(Config.Username) && !string.IsNullOrEmpty(Config.Password);
        }

        public static Pipeline GetActualPipeline(out string json)
        {
            // The account's first pipeline is the one deals are put in.
            var pipelines = JsonConvert.DeserializeObject<List<Pipeline>>(Execute("pipelines", HttpMetod.GET, null, out json));
            return pipelines != null && pipelines.Count > 0 ? pipelines[0] : null;
        }

        public static List<Status> GetStatuses()
        {
            return JsonConvert.DeserializeObject<List<Status>>(Execute("statuses", HttpMetod.GET, null, out _));
        }

        /// <summary>
        /// Creates the statuses in the pipeline; gives them back as the service stored them (with
        /// their ids).
        /// </summary>
        public static List<Status> UploadStatuses(List<Status> statuses, string pipelineId)
        {
            var result = new List<Status>();
            foreach (var status in statuses)
            {
                var created = Execute("pipelines/" + Uri.EscapeDataString(pipelineId ?? "") + "/statuses", HttpMetod.JsonPost, status, out _);
                result.Add(JsonConvert.DeserializeObject<Status>(created));
            }
            return result;
        }

        /// <summary>The records of kind T, filtered by query (name=value pairs, may be empty).</summary>
        public static List<T> GetEntities<T>(out string json, string query)
        {
            var method = GetPath(typeof(T)) + (string.IsNullOrEmpty(query) ? "" : "?" + query);
            return JsonConvert.DeserializeObject<List<T>>(Execute(method, HttpMetod.GET, null, out json)) ?? new List<T>();
        }

        public static CustomFieldCreation CreateCustomField(CustomFieldCreation field, out string json)
        {
            return JsonConvert.DeserializeObject<CustomFieldCreation>(Execute(GetPath(typeof(CustomFieldCreation)), HttpMetod.JsonPost, field, out json));
        }

        public static void CreateContact(Contact contact, out string json)
        {
            Execute(GetPath(typeof(Contact)), HttpMetod.JsonPost, contact, out json);
        }

        /// <summary>The lead or deal (by T) with the program's id outerId.</summary>
        public static T GetDealByOuterId<T>(string outerId, out string json)
        {
            return JsonConvert.DeserializeObject<T>(Execute(GetPath(typeof(T)) + "/outer/" + Uri.EscapeDataString(outerId ?? ""), HttpMetod.GET, null, out json));
        }

        /// <summary>Creates the record as a deal (isDeal) or as a lead.</summary>
        public static void CreateDeal(IContract deal, out string json, bool isDeal)
        {
            Execute(isDeal ? "deals" : "leads", HttpMetod.JsonPost, deal, out json);
        }

        /// <summary>Updates the deal (isDeal) or lead stored under the record's OuterId.</summary>
        public static void UpdateDeal(IContract deal, out string json, bool isDeal)
        {
            Execute((isDeal ? "deals" : "leads") + "/outer/" + Uri.EscapeDataString(deal.OuterId ?? ""), HttpMetod.PUT, deal, out json);
        }

        private static string GetPath(Type type)
        {
            if (type == typeof(Lead))
                return "leads";
            if (type == typeof(Deal))
                return "deals";
            if (type == typeof(Contact))
                return "contacts";
            if (type == typeof(CustomFieldCreation))
                return "custom_fields";
            if (type == typeof(Status))
                return "statuses";
            if (type == typeof(Pipeline))
                return "pipelines";
            throw new ArgumentException("SmartAnalytics: нет метода для " + type.Name);
        }

        private static string Execute(string method, HttpMetod verb, object data, out string responseText)
        {
            var url = Config.ApiUrl.TrimEnd('/') + "/" + method;
            var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes((Config.Username ?? "") + ":" + (Config.Password ?? "")));
            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", "Basic " + auth)
            };
            var request = new SimpleRequest(url, verb, null, 60000, data == null ? "" : "application/json; charset=utf-8", headers, "", "application/json");
            var response = request.Execute(data == null ? null : JsonConvert.SerializeObject(data));
            responseText = response != null ? response.ResultHtml : request.OriginalResponse;
            if (response == null)
                throw new Exception("SmartAnalytics " + method + ": " + request.OriginalError + (string.IsNullOrEmpty(responseText) ? "" : " " + responseText));
            return responseText;
        }
    }
}
