/*
 * JSON shapes for a task lookup: GetTaskRequest is the body Service.GetTask posts, and
 * GetTaskResponse is what it reads back, a status string plus the task data.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.RechkaAI.Models
{
	public class GetTaskResponse
	{
		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("task_data")]
		public TaskData TaskData { get; set; }
	}


	public class GetTaskRequest
	{
		[JsonProperty("account_id")]
		public string AccountId { get; set; }

		[JsonProperty("telegram_id")]
		public int TelegramId { get; set; }

		[JsonProperty("client_secret")]
		public string ClientSecret { get; set; }

		[JsonProperty("task_id")]
		public int? TaskId { get; set; }
	}
}
