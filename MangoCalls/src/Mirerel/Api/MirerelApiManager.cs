/*
 * Wraps a telephony HTTP API for placing a call, checking and creating an event subscription, and
 * resolving a recording link. The instance methods build URLs from Settings.BaseUrl and send
 * Settings.Token in the X-MPBX-API-AUTH-TOKEN header. CreateSubscription is static and takes its
 * URL and token as arguments. Each method treats only status 200 as success. MakeCall,
 * CheckSubscription and CreateSubscription report failure as a false flag, a null result or error
 * text, while GetRecordGlobalLink throws.
 */
namespace MangoCalls.Mirerel.Api
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text.RegularExpressions;

    using OBBELOR.Libs.SimpleHttp;

    using MangoCalls.Uiscom;

    using DRADELIN.Base.Common.Utils.Json;

    public class MirerelApiManager
    {
        /// <summary>
        /// A null settings throws here, so the later methods read Settings without checking it.
        /// </summary>
        public MirerelApiManager(MirerelSettings settings)
        {
            this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        private MirerelSettings Settings { get; }

        /// <summary>
        /// Returns (true, null) only on status 200. With a non-200 response, the error's
        /// description is request.OriginalError. With no response object at all, the raw
        /// OriginalResponse is deserialized as the error body. A null phone is sent as an empty
        /// phoneNumber, and the phone is URL-escaped, so "+7 900" goes out as "%2B7%20900".
        /// </summary>
        public Tuple<bool, MirerelErrorResponse> MakeCall(string externalPhone)
        {
            //Calling for first mobile number:
            //	http://hostname:port/mpbxapi/rest/[version]/abonents/[user number]/call?phoneNumber=[client number]

            SimpleRequest request = new SimpleRequest(
                Settings.BaseUrl + $"/abonents/{this.Settings.UserNumber}/call?phoneNumber={Uri.EscapeDataString(externalPhone ?? string.Empty)}",
                HttpMetod.Post, null, -1, "application/json", new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("X-MPBX-API-AUTH-TOKEN", this.Settings.Token)
                });

            SimpleResponse response = request.Execute();

            if (null != response && null != response.Response)
            {
                if (response.Response.StatusCode == HttpStatusCode.OK)
                {
                    return new Tuple<bool, MirerelErrorResponse>(true, null);
                }

                MirerelErrorResponse e = new MirerelErrorResponse { description = request.OriginalError };
                return new Tuple<bool, MirerelErrorResponse>(false, e);
            }

            var res = request.OriginalResponse.Deserialize<MirerelErrorResponse>();
            return new Tuple<bool, MirerelErrorResponse>(false, res);
        }

        /// <summary>
        /// Returns (true, null) on status 200 and (false, OriginalError) in every other case,
        /// including when no response came back. subId goes into the query as it is, so it must not
        /// contain characters that need URL escaping.
        /// </summary>
        public Tuple<bool, string> CheckSubscription(string subId)
        {
            SimpleRequest request = new SimpleRequest(
                Settings.BaseUrl + $"/subscription?subscriptionId={subId}",
                HttpMetod.Get, null, -1, "", new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("X-MPBX-API-AUTH-TOKEN", this.Settings.Token)
                });

            SimpleResponse response = request.Execute();
            
            if (null != response && null != response.Response && response.Response.StatusCode == HttpStatusCode.OK)
            {
                return new Tuple<bool, string>(true, null);
            }

            return new Tuple<bool, string>(false, request.OriginalError);
        }

        /// <summary>
        /// First tries the link as given. If that does not return 200, it rewrites a digits@host
        /// segment to bare digits and tries once more. It throws when neither attempt succeeds, or
        /// when a 200 body does not deserialize.
        /// </summary>
        public string GetRecordGlobalLink(string internalLink)
        {
            SimpleRequest request = new SimpleRequest(
                Settings.BaseUrl + internalLink,
                HttpMetod.Get, null, -1, "", new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("X-MPBX-API-AUTH-TOKEN", this.Settings.Token)
                });

            SimpleResponse response = request.Execute();
            if (null != response && null != response.Response && response.Response.StatusCode == HttpStatusCode.OK)
            {
                MirerelCallRecordInfo result = response.ResultHtml.Deserialize<MirerelCallRecordInfo>();
                // A 200 with an unreadable body is not retried; it throws with the raw body in the
                // message.
                if (null == result)
                {
                    throw new Exception($"Ошибка десериализации информации о записи. Оригинальное значение{response.ResultHtml}");
                }

                return result.url;
            }

            // Example: "/records/5/71234@pbx/reference" matches "71234@pbx", which gives "71234"
            // and then "1234" once the leading 7 is dropped. The retry then asks for
            // "/records/5/1234/reference".
            Regex msidsdn = new Regex(@"\d+@[^\/]+");
            var match = msidsdn.Match(internalLink);
            if (match.Success)
            {
                string nmb = match.Value;
                nmb = nmb.Substring(0, nmb.IndexOf("@"));
                // The pattern needs at least one digit before the @, so nmb is never empty here,
                // and only one leading 7 is removed.
                if (nmb[0] == '7')
                {
                    nmb = nmb.Substring(1);
                }

                // Replace rewrites every digits@host match, each one with the number taken from
                // the first match.
                internalLink = msidsdn.Replace(internalLink, nmb);
                SimpleRequest request_ntmb = new SimpleRequest(
                    Settings.BaseUrl + internalLink,
                    HttpMetod.Get, null, -1, "", new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("X-MPBX-API-AUTH-TOKEN", this.Settings.Token)
                    });

                SimpleResponse response_ntmb = request_ntmb.Execute();
                if (null != response_ntmb && null != response_ntmb.Response && response_ntmb.Response.StatusCode == HttpStatusCode.OK)
                {
                    MirerelCallRecordInfo result = response_ntmb.ResultHtml.Deserialize<MirerelCallRecordInfo>();
                    if (null == result)
                    {
                        throw new Exception($"Ошибка десериализации информации о записи. Оригинальное значение{response_ntmb.ResultHtml}");
                    }

                    return result.url;
                }

                throw new Exception(request_ntmb.OriginalError);
            }

            // There was no digits@host segment to rewrite, so the first request's error is raised.
            throw new Exception(request.OriginalError);
        }

        /// <summary>
        /// Uses the passed URL and token rather than Settings. The out values give the caller the
        /// exact URL, body and raw reply whatever the outcome.
        /// </summary>
        public static Tuple<MirerelSubscriptionResult, string> CreateSubscription(string mirerelHttp, string handlerUrl,
            string token, string internalNumber, out string execUrl, out string execJson, out string postResult)
        {
            // Adding a missing trailing slash makes a base with or without one both lead to
            // base/subscription.
            if (!mirerelHttp.EndsWith("/"))
            {
                mirerelHttp += "/";
            }

            string apiString = mirerelHttp + "subscription";
            execUrl = apiString;

            SimpleRequest request = new SimpleRequest(apiString, HttpMetod.Put, null, -1, "application/json", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("X-MPBX-API-AUTH-TOKEN", token)
            });

            // The body is built by concatenation, so internalNumber and handlerUrl go in as they
            // are and must not contain quotes or backslashes. The pattern field takes the internal
            // number, and the subscription type is fixed.
            string json = "{\"pattern\":\"" + internalNumber + "\",\"expires\":" + 315360000000 + ",\"subscriptionType\":\"ADVANCED_CALL\", \"url\":\"" + handlerUrl + "\"}";
            execJson = json;

            var response = request.Execute(json);

            if (null != response && null != response.Response && response.Response.StatusCode == HttpStatusCode.OK)
            {
                postResult = response.ResultHtml;
                return new Tuple<MirerelSubscriptionResult, string>(response.ResultHtml.Deserialize<MirerelSubscriptionResult>(), null);
            }

            // On failure the first item is null and the second joins OriginalError and
            // OriginalResponse with a colon.
            postResult = request.OriginalResponse;
            return new Tuple<MirerelSubscriptionResult, string>(null, request.OriginalError + ":" + request.OriginalResponse);
        }
    }
}
