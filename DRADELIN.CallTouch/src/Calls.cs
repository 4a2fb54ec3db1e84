/*
 * Fetches a site's call log for a date range from Calltouch page by page and turns each page's
 * records into CallInfo objects. GetCalls builds each page address with BuildCallsListUrl, reads
 * pageTotal from every reply to decide how many pages to fetch, and passes pages to
 * ExtractCallObjects. CallInfo keeps a call's raw text fields and parses its date only when
 * CallTime is read.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WelneLin.Libs;
using Newtonsoft.Json;
using System.Globalization;

namespace DRADELIN.CallTouch
{
    public partial class API
    {
       
        public partial class Calls
        {
            /// <summary>
            /// Asks for up to 500 calls per page. Dates are formatted with dots and then given
            /// slashes, because a slash in a .NET format string is the culture's date separator
            /// while a dot is copied literally.
            /// </summary>
            private static string BuildCallsListUrl(string siteId, DateTime beginDate, DateTime endDate, int pageNumber)
            {
                return  ApiUrl + "calls-service/RestAPI/" + siteId + "/calls-diary/calls?clientApiId=" + ApiToken + "&dateFrom=" + beginDate.ToString("dd.MM.yyyy").Replace(".","/") + "&dateTo=" + endDate.ToString("dd.MM.yyyy").Replace(".", "/") + "&page=" + pageNumber + "&limit=500";
            }

            /// <summary>
            /// Получение списка звонков за указанный срок
            /// </summary>
            /// <param name="siteId">ID ресурса</param>
            /// <param name="beginDate">Начало интервала</param>
            /// <param name="endDate">Конец интервала</param>
            /// <param name="error">Ошибка работы метода</param>
            /// <returns>Список звонков за указанный интервал</returns>
            public static List<CallInfo> GetCalls(string siteId, DateTime beginDate, DateTime endDate, out string error)
            {
                error = "";
                List<CallInfo> list = new List<CallInfo>();
                // pageTotal starts at 0, so the first page is always fetched and later ones only
                // while the last known pageTotal allows.
                int pageTotal = 0;
                int pageNumber = 1;

                do
                {
                    string result = HttpEngine.GetData(BuildCallsListUrl(siteId, beginDate, endDate, pageNumber));
                    if (!string.IsNullOrEmpty(result))
                    {
                        try
                        {
                            object src = JsonConvert.DeserializeObject(result);

                            if (src != null && src is JObject)
                            {
                                JToken arrayWithData = (src as JObject).GetValue("pageTotal");
                                // A reply without pageTotal keeps the earlier count; an unreadable
                                // value resets it to 0, which ends the loop; records are taken
                                // only when the count is at least 1.
                                if (arrayWithData != null && int.TryParse(arrayWithData.ToString(), out pageTotal) && pageTotal >= 1)
                                {
                                    list.AddRange(ExtractCallObjects(src as JObject));
                                }
                            }
                            else
                            {
                                // A reply that is not a JSON object stops paging; calls from
                                // earlier pages are still returned with the error.
                                error = "Ответ сервиса имеет некорректный формат";
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                            // On an exception, such as malformed JSON, the result is null rather
                            // than a partial list.
                            list = null;
                            break;
                        }
                    }
                    else
                    {
                        // An empty reply only records the error; paging continues if the last
                        // known pageTotal allows it.
                        error = "Ответ от сервиса не получен";
                    }

                    pageNumber++;
                }
                while (pageNumber <= pageTotal);

                return list; 
            }

            /// <summary>
            /// The calls of one page of the call log: each element of its "records" array read as a
            /// CallInfo. A page without the array gives no calls; elements that read as null are
            /// skipped.
            /// </summary>
            private static List<CallInfo> ExtractCallObjects(JObject page)
            {
                List<CallInfo> calls = new List<CallInfo>();
                JArray records = page.GetValue("records") as JArray;
                if (records != null)
                {
                    foreach (JToken record in records)
                    {
                        CallInfo call = record.ToObject<CallInfo>();
                        if (call != null)
                            calls.Add(call);
                    }
                }
                return calls;
            }

            /// <summary>
            /// Filled by Json.NET from one record; fields keep their empty-string defaults when the
            /// record lacks the key.
            /// </summary>
            public class CallInfo
            {
                public string callerNumber = "";
                public string utmContent = "";
                public string utmTerm = "";
                public string keyword = "";
                public string utmCampaign = "";
                public string date = "";
                public string callId = "";
                public string medium = "";
                public string url = "";
                public string city = "";
                public string duration = "";
                public string phoneNumber = "";
                public string source = "";
                public string utmMedium = "";
                public string utmSource = "";

                public DateTime CallTime
                {
                    get
                    {
                        // Fallback returned when date is empty or does not match; parse errors are
                        // swallowed.
                        DateTime retDate = new DateTime(1900, 1, 1);
                        if (!string.IsNullOrEmpty(date))
                        {
                            try
                            {
                                // Slashes become dots so dates written either way fit one
                                // day-first pattern with 24-hour time and seconds.
                                retDate = DateTime.ParseExact(date.Replace("/","."), "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            catch { }
                        }

                        return retDate;
                    }
                }

            }

        }
    }
}
