/*
 * Wraps one WebClient to call the API's GetRequestsModule method. It builds a version "100"
 * CommonRequest with the stored API key, POSTs its JSON as UTF-8 bytes to the given URL, and
 * parses the UTF-8 reply as a CommonResponse. If the reply has an error, it is raised as
 * InteractionApiException; otherwise the result's items are returned. Dispose releases the
 * WebClient.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Collections.Generic;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;

namespace DRADELIN.Base.WebHelpers.IntegrationApi
{
    public class ApiTestClient : IDisposable {
        private WebClient Wc { get; } = new WebClient();
        private string Url { get; }
        private string ApiKey { get; }

        public ApiTestClient(string url, string apiKey) {
            ApiKey = apiKey;
            // A null URL fails at construction, but the API key is stored as given, even if it is
            // null.
            Url = url ?? throw new ArgumentNullException();
            Wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
        }

        public IEnumerable<RequestModuleDto> GetRequestsModule(GetCoreModuleObjectsDtoRequest requestParams) {

            var request = new CommonRequest<GetCoreModuleObjectsDtoRequest>() {
                ApiKey = ApiKey,
                ApiVersion = "100",
                Method = "GetRequestsModule",
                Parameters = requestParams
            };
            var responseData = Wc.UploadData(Url, "POST", Encoding.UTF8.GetBytes(request.Serialize(Config.JsonDateFormatSettings)));
            var result = Encoding.UTF8.GetString(responseData).Deserialize<CommonResponse<GetRequestsModuleResponceDto>>(Config.JsonDateFormatSettings);
            // Only the first error in the reply is reported; any later ones are dropped.
            var error = result?.Errors?.FirstOrDefault();
            if (error != null) {
                throw new InteractionApiException(error.Code, error.Message, error.Exception);
            }

            return result.Result.Items;
        }

        public void Dispose() {
            Wc.Dispose();
        }
    }
}
