/*
 * Wraps an HTTP service that returns reference data on vehicle brands, models, years, modification
 * filters and modifications as JSON. Each public call builds a query from the static ApiUrl and
 * ApiToken plus an operation name, and sends it through GetResponse, which fetches the text with
 * HttpEngine.GetData and parses the envelope into ResponseResult. The typed methods then treat
 * state 1 as success: they write the returned dbVersion back through their ref parameter and turn
 * data into items. On any other state they copy the server's error instead. ApiUrl and ApiToken
 * must be set before the first call, and each lower-level lookup takes the ids of the levels above
 * it as parameters.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelneLin.Libs;

/*
 * 
{
   "state":1, //0/1
   "data":{object}, //in error equals null
   "error":{string}, //in success equals null
   "dbVersion": {string}, //in error equals null
}
*/

namespace DRADELIN.ARP.InterOp
{
    public class Api
    {
        /// <summary>
        /// Json.NET fills these public fields by name; because data is typed object it receives a
        /// raw JToken (JArray, JObject or a value), so callers test its type before converting it.
        /// </summary>
        public class ResponseResult
        {
            /// <summary>
            /// The callers treat only 1 as success; for any other value they read the message from
            /// error.
            /// </summary>
            public int state;
            public object data;
            /// <summary>
            /// These defaults apply only when the field is absent; an explicit JSON null sets the
            /// field to null.
            /// </summary>
            public string error = "";
            public string dbVersion = "";

            public ResponseResult() { }
        }

        /// <summary>
        /// Shared static state read by every request, so changing it affects all later calls from
        /// any caller.
        /// </summary>
        public static string ApiToken = "";
        public static string ApiUrl = "";

        /// <summary>
        /// Returns non-null exactly when error comes back empty: an empty body, a parse exception
        /// or a parsed null each give null with a message. It does not look at state, which each
        /// caller checks itself.
        /// </summary>
        public static ResponseResult GetResponse(string url, out string error)
        {
            ResponseResult result = null;
            error = "";
            string response = HttpEngine.GetData(url);
            if (!string.IsNullOrEmpty(response))
            {
                try
                {
                    // The as-cast plus null check covers a body that parses to nothing, such as
                    // the JSON literal null.
                    result = JsonConvert.DeserializeObject(response, typeof(ResponseResult)) as ResponseResult;
                    if (result == null)
                        error = "json convert fail";
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                }
            }
            else
                error = "empty response";

            return result;
        }



        // На вход передается код справочника. На выход выдается массив со списком доступных по этому справочнику записей
        public static List<XMarka> GetBrands(ref string dbVersion, out string error)
        {
            List<XMarka> result = new List<XMarka>();
            // With dbVersion "v" the query reads
            // ?token=<ApiToken>&dbVersion=v&operation=getBrands; the caller's current version is
            // always sent.
            ResponseResult response = GetResponse(ApiUrl + "?token=" + ApiToken + "&dbVersion=" + dbVersion + "&operation=getBrands", out error);
            // When GetResponse fails, the method skips this block and returns the empty list with
            // GetResponse's error, so an empty list alone does not mean success.
            if (response != null)
            {
                try
                {
                    if (response.state == 1)
                    {
                        // The version is updated only on success, so a failed call leaves the
                        // caller's value as it was for the next request.
                        dbVersion = response.dbVersion;
                        // Data that is missing or not an array gives an empty list with an empty
                        // error.
                        if (response.data != null && response.data is JArray)
                        {
                            foreach (JToken oneItem in response.data as JArray)
                            {
                                // Each element is turned back into JSON text and parsed on its
                                // own, so an element that parses to null is skipped without
                                // failing the rest.
                                XMarka mark = JsonConvert.DeserializeObject(oneItem.ToString(), typeof(XMarka)) as XMarka;
                                if (mark != null)
                                    result.Add(mark);
                            }
                        }
                    }
                    else
                        error = response.error;
                }
                catch (Exception exc)
                {
                    // Only an exception during conversion returns null; the other failure paths
                    // return an empty list, so callers must handle both.
                    error = exc.Message;
                    result = null;
                }
            }
            return result;
        }


        // На вход передается код справочника и код марки. На выход выдается массив со списком доступных моделей
        public static List<XModel> GetModels(string brandId, ref string dbVersion, out string error)
        {
            // Same flow as GetBrands, with brandId added to the query.
            List<XModel> result = new List<XModel>();
            ResponseResult response = GetResponse(ApiUrl + "?token=" + ApiToken + "&dbVersion=" + dbVersion + "&operation=getModels&brandId=" + brandId, out error);
            if (response != null)
            {
                try
                {
                    if (response.state == 1)
                    {
                        dbVersion = response.dbVersion;
                        if (response.data != null && response.data is JArray)
                        {
                            foreach (JToken oneItem in response.data as JArray)
                            {
                                XModel model = JsonConvert.DeserializeObject(oneItem.ToString(), typeof(XModel)) as XModel;
                                if (model != null)
                                    result.Add(model);
                            }
                        }
                    }
                    else
                        error = response.error;
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    result = null;
                }
            }
            return result;
        }


        // На вход передается код справочника, код марки и код модели. На выход выдается массив со списком годов
        public static List<int> GetYears(string brandId, string modelId, ref string dbVersion, out string error)
        {
            List<int> result = new List<int>();
            ResponseResult response = GetResponse(ApiUrl + "?token=" + ApiToken + "&dbVersion=" + dbVersion + "&operation=getYears&brandId=" + brandId + "&modelId=" + modelId, out error);
            if (response != null)
            {
                try
                {
                    if (response.state == 1)
                    {
                        dbVersion = response.dbVersion;
                        if (response.data != null && response.data is JArray)
                        {
                            foreach (JToken oneItem in response.data as JArray)
                            {
                                int year = 0;
                                // A number token gives its digits and a string token its bare
                                // text, so [2010, "2011", "x", 0] yields [2010, 2011]; values that
                                // do not parse, and values of zero or below, are dropped.
                                if (int.TryParse(oneItem.ToString(), out year))
                                {
                                    if (year > 0)
                                        result.Add(year);
                                }
                            }
                        }
                    }
                    else
                        error = response.error;
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    result = null;
                }
            }
            return result;
        }


        // На вход передается код справочника, код марки, код модели и год. На выход выдаются доступные варианты значений для фильтров выбора модификации
        public static XModFilter GetModFilter(string brandId, string modelId, int year, ref string dbVersion, out string error)
        {
            // Starts as null and stays null if data is not a JSON object, so a successful call can
            // return null with an empty error.
            XModFilter result = null;
            // The int year is appended in its decimal form.
            ResponseResult response = GetResponse(ApiUrl + "?token=" + ApiToken + "&dbVersion=" + dbVersion + "&operation=getModFilter&brandId=" + brandId + "&modelId=" + modelId + "&year=" + year, out error);
            if (response != null)
            {
                try
                {
                    if (response.state == 1)
                    {
                        dbVersion = response.dbVersion;
                        if (response.data != null && response.data is JObject)
                            result = JsonConvert.DeserializeObject(response.data.ToString(), typeof(XModFilter)) as XModFilter;
                    }
                    else
                        error = response.error;
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    result = null;
                }
            }
            return result;
        }


        // На вход передается код справочника, код марки, код модели, год и данные фильтров выбора модификации. На выход выдаются модификации, подходящие по заданным критериям
        public static List<XModification> GetModificationsByFilter(string brandId, string modelId, int year, string engineFilter, string transmissionFilter, string v3Filter, string powerLsFilter, ref string dbVersion, out string error)
        {
            // The four filter strings go into the query exactly as given, after the brand, model
            // and year.
            List<XModification> result = new List<XModification>();
            ResponseResult response = GetResponse(
                ApiUrl +
                    "?token=" + ApiToken +
                    "&dbVersion=" + dbVersion +
                    "&operation=getModificationsByFilter" +
                    "&brandId=" + brandId +
                    "&modelId=" + modelId +
                    "&year=" + year +
                    "&engine=" + engineFilter +
                    "&transmission=" + transmissionFilter +
                    "&v3=" + v3Filter +
                    "&powerLS=" + powerLsFilter,
                out error
            );
            if (response != null)
            {
                try
                {
                    if (response.state == 1)
                    {
                        dbVersion = response.dbVersion;
                        if (response.data != null && response.data is JArray)
                        {
                            foreach (JToken oneItem in response.data as JArray)
                            {
                                // As in GetBrands, elements that parse to null are skipped.
                                XModification model = JsonConvert.DeserializeObject(oneItem.ToString(), typeof(XModification)) as XModification;
                                if (model != null)
                                    result.Add(model);
                            }
                        }
                    }
                    else
                        error = response.error;
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    result = null;
                }
            }
            return result;
        }


        // На вход передается код справочника, код марки, код модели и год . На выход выдаются модификации, подходящие по заданным критериям
        public static List<XModification> GetModificationsByYear(string brandId, string modelId, int year, ref string dbVersion, out string error)
        {
            // Same flow as GetModificationsByFilter, without the four filter parameters.
            List<XModification> result = new List<XModification>();
            ResponseResult response = GetResponse(
                ApiUrl +
                    "?token=" + ApiToken +
                    "&dbVersion=" + dbVersion +
                    "&operation=getModificationsByYear" +
                    "&brandId=" + brandId +
                    "&modelId=" + modelId +
                    "&year=" + year,
                out error
            );
            if (response != null)
            {
                try
                {
                    if (response.state == 1)
                    {
                        dbVersion = response.dbVersion;
                        if (response.data != null && response.data is JArray)
                        {
                            foreach (JToken oneItem in response.data as JArray)
                            {
                                XModification model = JsonConvert.DeserializeObject(oneItem.ToString(), typeof(XModification)) as XModification;
                                if (model != null)
                                    result.Add(model);
                            }
                        }
                    }
                    else
                        error = response.error;
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    result = null;
                }
            }
            return result;
        }


        // На вход передается код справочника, код марки, код модели и код модификации и год. На выход выдаются данные модификации
        public static XModification GetModificationById(string brandId, string modelId, int year, string modificationId, ref string dbVersion, out string error)
        {
            // Starts as a blank object, not null. A transport failure, or a success with null
            // data, therefore returns an empty XModification, and only a conversion exception
            // returns null.
            XModification result = new XModification();
            ResponseResult response = GetResponse(
                ApiUrl +
                    "?token=" + ApiToken +
                    "&dbVersion=" + dbVersion +
                    "&operation=getModificationById" +
                    "&brandId=" + brandId +
                    "&modelId=" + modelId +
                    "&year=" + year +
                    "&modificationId=" + modificationId,
                out error
            );
            if (response != null)
            {
                try
                {
                    if (response.state == 1)
                    {
                        dbVersion = response.dbVersion;
                        // Unlike GetModFilter, there is no check for a JSON object here; any
                        // non-null token is parsed from its text.
                        if (response.data != null)
                            result = JsonConvert.DeserializeObject(response.data.ToString(), typeof(XModification)) as XModification;
                    }
                    else
                        error = response.error;
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    result = null;
                }
            }
            return result;
        }


        /*
         * На вход передается код типа перечисления
         * На выход выдается массив items со всеми элементами данного перечисления.
        */
        public static List<string> GetEnum(int enumType, ref string dbVersion, out string error)
        {
            List<string> result = new List<string>();
            // enumType is sent as the eType value in its decimal form.
            ResponseResult response = GetResponse(ApiUrl + "?token=" + ApiToken + "&dbVersion=" + dbVersion + "&operation=getEnum&eType=" + enumType, out error);
            if (response != null)
            {
                try
                {
                    // As in the other calls, a non-success state copies the server's error; the
                    // caller gets an empty list and that error.
                    if (response.state == 1)
                    {
                        dbVersion = response.dbVersion;
                        if (response.data != null && response.data is JArray)
                        {
                            // A string element is added as its bare text, while an object or array
                            // element is added as its JSON text.
                            foreach (JToken oneItem in response.data as JArray)
                                result.Add(oneItem.ToString());
                        }
                    }
                    else
                        error = response.error;
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    result = null;
                }
            }
            return result;
        }


        //  На вход получает ничего
        //  На выход выдает список доступных dbVersion
        public static List<string> GetAvailableDbVersions(out string error)
        {
            List<string> result = new List<string>();
            // No dbVersion is sent or returned here, unlike the other calls.
            ResponseResult response = GetResponse(ApiUrl + "?token=" + ApiToken + "&operation=getAvailableDbVersions", out error);
            if (response != null)
            {
                try
                {
                    // On a state other than 1, this method does not copy the server's error; the
                    // count check below supplies a fixed message instead.
                    if (response.state == 1 && response.data != null && response.data is JArray)
                    {
                        foreach (JToken oneItem in response.data as JArray)
                            result.Add(oneItem.ToString());
                    }
                    // Whenever the list ends up empty, error is non-empty: either GetResponse's
                    // message or this fixed text, which replaces even a server error.
                    if (result.Count == 0)
                        error = "отсутствуют доступные версии базы данных";
                }
                catch (Exception exc)
                {
                    error = exc.Message;
                    result = null;
                }
            }
            return result;
        }

    } // class Api
} // namespace DRADELIN.ARP.InterOp
