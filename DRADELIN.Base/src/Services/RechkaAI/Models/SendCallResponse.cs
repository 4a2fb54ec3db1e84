/*
 * JSON shapes for submitting a call: SendCallRequest carries credentials, the call id and the
 * recording link, and SendCallResponse returns a numeric status, a message and the task id used
 * for later lookups.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.RechkaAI.Models
{
	public class SendCallResponse
	{
		/// <summary>
		/// Service.SendCall accepts only an explicit 200 here; a missing status is rejected too.
		/// </summary>
		[JsonProperty("status")]
		public int? Status { get; set; }

		[JsonProperty("call_id")]
		public string CallId { get; set; }

		[JsonProperty("task_id")]
		public int? TaskId { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }
	}

	public class SendCallRequest
	{
		[JsonProperty("account_id")]
		public string AccountId { get; set; }

		[JsonProperty("telegram_id")]
		public int? TelegramId { get; set; }

		[JsonProperty("client_secret")]
		public string ClientSecret { get; set; }

		[JsonProperty("call_id")]
		public string CallId { get; set; }

		[JsonProperty("call_url")]
		public string CallUrl { get; set; }
	}
}
