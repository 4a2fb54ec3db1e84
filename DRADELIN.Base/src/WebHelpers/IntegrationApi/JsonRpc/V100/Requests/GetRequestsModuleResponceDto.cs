/*
 * Response body for request-module queries. The items arrive under the JSON name "Requests" and
 * are kept in one list that is created once with the object.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests
{
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;

    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;

    public class GetRequestsModuleResponceDto : IBaseObjectsApiResponce<RequestModuleDto>
    {
        [JsonIgnore]
        private readonly List<RequestModuleDto> _requests = new List<RequestModuleDto>();

        [JsonProperty("Requests")]
        public List<RequestModuleDto> Items
        {
            get
            {
                return this._requests;
            }
            set
            {
                // The setter clears and refills the existing list instead of replacing it, so
                // assigning null leaves an empty list and Items never returns null.
                this._requests.Clear();
                this._requests.AddRange(value ?? Enumerable.Empty<RequestModuleDto>());
            }
        }

        public double DbSpeed { get; set; }

        public long TotalCount { get; set; }
    }
}
