/*
 * Sends a task id out and reads back a status, nested TaskData payload and message, each property
 * bound to a snake_case JSON key through Newtonsoft.Json's JsonProperty.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.XReCall.Models
{
    public class GetTaskRequest
    {
        [JsonProperty("task_id")]
        public string TaskId { get; set; }
    }
    public class GetTaskResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("task_data")]
        public TaskData TaskData { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

}
