/*
 * Query parameters for a core-module object request: condition strings, paging and a top limit go
 * into the JSON payload, while ModuleId and CurrentUser are JsonIgnore and stay out of it.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core
{
    using Tortalor.Aquilon2.Core;

    using Newtonsoft.Json;

    public class GetCoreModuleObjectsDtoRequest : ICurrentUser
    {
        public string FMConditionsStr { get; set; }

        public string SMConditionsStr { get; set; }

        public int? PageSize { get; set; }

        public int? PageNumber { get; set; }

        public long? TopSize { get; set; }

        [JsonIgnore]
        public string ModuleId { get; set; }

        [JsonIgnore]
        public User CurrentUser { get; set; }

       
    }
}
