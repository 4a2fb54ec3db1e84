/*
 * Request and response wrappers that carry a single BaseObjectDto; ModuleId and CurrentUser are
 * excluded from the JSON, so only the object itself is sent.
 */
using Newtonsoft.Json;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc
{
    public class BaseObjectRequest : ICurrentUser
    {
        public BaseObjectDto InputObject { get; set; }
        [JsonIgnore]
        public string ModuleId { get; set; }

        [JsonIgnore]
        public Tortalor.Aquilon2.Core.User CurrentUser { get; set; }
    }

    public class BaseObjectResponse
    {
        public BaseObjectDto ResultObject { get; set; }
    }
}
