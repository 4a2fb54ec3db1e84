/*
 * Envelope types for a JSON-RPC style API. A request names the key, version, method and module,
 * and its generic subclass adds typed parameters. A response echoes the key, version and method,
 * lists errors and carries a typed result. Error codes travel as integers, while the in-process
 * exception stays out of the JSON.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc
{
    public class CommonRequest
    {
        [JsonIgnore]
        public Tortalor.Aquilon2.Core.User CurrentUser = null;
        [JsonProperty("ApiKey")]
        public string ApiKey { get; set; }
        [JsonProperty("UserKey")]
        public string UserKey { get; set; }
        [JsonProperty("ApiVersion")]
        public string ApiVersion { get; set; }
        [JsonProperty("Method")]
        public string Method { get; set; }
        [JsonProperty("ModuleId")]
        public string ModuleId { get; set; }
    }

    public class CommonRequest<T> : CommonRequest
    {
        [JsonProperty("Parameters")]
        public T Parameters { get; set; }
    }

    public class CommonError
    {
        /// <summary>
        /// The attribute lets Newtonsoft read and write this private property. The plain cast means
        /// that any integer round-trips unchanged, even one that has no named ErrorCodes member.
        /// </summary>
        [JsonProperty("Code")]
        private int CodeInt
        {
            get => (int)Code;
            set => Code = (ErrorCodes)value;
        }
        [JsonIgnore]
        public ErrorCodes Code { get; set; }
        [JsonProperty("Message")]
        public string Message { get; set; }
        [JsonIgnore]
        public System.Exception Exception { get; set; }
        [JsonProperty("StackTrace")]
        public string StackTrace { get; set; }

        [JsonProperty("ExceptionMessage")]
        public string ExceptionMessage { get; set; }
    }

    public class CommonResponse
    {
        [JsonIgnore]
        private readonly List<CommonError> _errors = new List<CommonError>();
        [JsonProperty("ApiKey")]
        public string ApiKey { get; set; }
        [JsonProperty("ApiVersion")]
        public string ApiVersion { get; set; }
        [JsonProperty("Method")]
        public string Method { get; set; }

        [JsonProperty("Errors")]
        public IEnumerable<CommonError> Errors
        {
            get => _errors;
            // The setter fills the same readonly list instead of replacing it. A null value
            // becomes an empty list, so the getter never returns null.
            set
            {
                _errors.Clear();
                _errors.AddRange(value ?? Enumerable.Empty<CommonError>());
            }
        }

        public double Duration { get; set; }
    }

    public class CommonResponse<T> : CommonResponse
    {
        [JsonProperty("Result")]
        public T Result { get; set; }
    }
}
