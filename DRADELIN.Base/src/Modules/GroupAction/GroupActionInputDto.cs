/*
 * Request for a group action on the selected object ids. ModuleId and CurrentUser are skipped by
 * Json.NET, so code must fill them after deserialization; the ICurrentUser contract exposes
 * CurrentUser.
 */
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;

namespace DRADELIN.Base.Modules.GroupAction
{
    public class GroupActionInputDto: ICurrentUser
    {
        public List<long> Ids { get; set; }

        [JsonIgnore]
        public string ModuleId { get; set; }

        [JsonIgnore]
        public User CurrentUser { get; set; }
    }
}
