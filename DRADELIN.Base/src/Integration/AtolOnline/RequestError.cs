namespace DRADELIN.Base.Integration.AtolOnline
{
	/// <summary>
	/// Объект ошибки, пришедшей в результате обработки запроса
	/// </summary>
	public class RequestError
	{
		/// <summary>
		/// Empty by default, so an error object with no text reads as no error.
		/// </summary>
		public string error_id { get; set; } = "";
		public int code { get; set; }
		public string text { get; set; } = "";
		public string type { get; set; } = "";

		/// <summary>
		/// Only the text decides; an error with a code but empty text counts as no error.
		/// </summary>
		public bool HasError => !string.IsNullOrEmpty(text);
	}
}
