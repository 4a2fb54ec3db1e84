/*
 * Typed body of the report query that Processor.GetPrintResultRequestResult deserializes into; the
 * strings default to empty and payload to null, and error and timestamp come from RequestResult.
 */
namespace DRADELIN.Base.Integration.AtolOnline
{
	/// <summary>
	/// Результат обработки запроса результата печати документа
	/// </summary>
	public class GetPrintResultRequestResult : RequestResult
	{
		public string uuid { get; set; } = "";
		public string status { get; set; } = "";
		public Classes.AtolPayLoad payload { get; set; } = null;
		public string group_code { get; set; } = "";
		public string daemon_code { get; set; } = "";
		public string device_code { get; set; } = "";
		public string external_id { get; set; } = "";
		public string callback_url { get; set; } = "";
	}
}
