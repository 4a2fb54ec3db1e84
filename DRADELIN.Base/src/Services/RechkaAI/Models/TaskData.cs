/*
 * Task data returned by a task lookup; ReportStatus is mapped by Service.GetStatus, and CallReport
 * holds the labelled answers that Service.ProcessQuestions reads by exact key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.RechkaAI.Models
{
	public class TaskData
	{
		[JsonProperty("account_id")]
		public string AccountId { get; set; }

		[JsonProperty("call_id")]
		public string CallId { get; set; }

		[JsonProperty("call_report")]
		public Dictionary<string, string> CallReport { get; set; }

		[JsonProperty("transcript")]
		public string Transcript { get; set; }

		[JsonProperty("report_status")]
		public string ReportStatus { get; set; }

		[JsonProperty("task_id")]
		public int? TaskId { get; set; }

		[JsonProperty("telegram_id")]
		public int? TelegramId { get; set; }
	}
}
