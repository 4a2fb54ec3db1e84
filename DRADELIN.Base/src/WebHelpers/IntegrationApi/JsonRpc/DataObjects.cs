/*
 * Reusable parameter and result shapes for API methods: lists of numeric or string ids, pairs of
 * long, bool and string values, a single object id, an empty parameter set and a boolean outcome.
 * Types that implement ICurrentUser carry ModuleId and CurrentUser only in memory, because both
 * are excluded from the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc
{
    public class SimpleIdsInputDto: ICurrentUser
    {
        public List<long> LongParamIds{ get; set; }
        public List<string> StringParamIds { get; set; }
        [JsonIgnore]
        public string ModuleId { get; set; }

        [JsonIgnore]
        public Tortalor.Aquilon2.Core.User CurrentUser { get; set; }
    }

    public class SimpleOutputDto
    {
        public long LongParamValue { get; set; }
        public long LongParamValue2 { get; set; }
        public bool BoolParamValue { get; set; }
        public bool BoolParamValue2 { get; set; }
        /// <summary>
        /// The string values start out empty rather than null, so a new object that has not been
        /// filled in serializes them as "".
        /// </summary>
        public string StringParamValue { get; set; } = "";
        public string StringParamValue2 { get; set; } = "";
    }

    public class SimpleInputDto : ICurrentUser
    {
        public long LongParamValue { get; set; }
        public bool BoolParamValue { get; set; }
        public long LongParamValue2 { get; set; }
        [JsonIgnore]
        public string ModuleId { get; set; }

        [JsonIgnore]
        public Tortalor.Aquilon2.Core.User CurrentUser { get; set; }

        public string StringParamValue { get; set; } = "";
        public string StringParamValue2 { get; set; } = "";
    }

    public class ObjectRequestParams
    {
        public long ObjectId { get; set; }
    }

    /// <summary>
    /// All of its members are ignored by the serializer, so it writes as an empty JSON object.
    /// </summary>
    public class VoidRequestParams : ICurrentUser
    {
        [JsonIgnore]
        public string ModuleId { get; set; }

        [JsonIgnore]
        public Tortalor.Aquilon2.Core.User CurrentUser { get; set; }
    }

    public class BooleanResponse
    {
        public bool OperationResult { get; set; }
    }
}
