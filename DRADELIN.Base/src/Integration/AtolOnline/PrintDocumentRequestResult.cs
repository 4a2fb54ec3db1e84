namespace DRADELIN.Base.Integration.AtolOnline
{
	/// <summary>
	/// Результат обработки запроса печати документа
	/// </summary>
	public class PrintDocumentRequestResult : RequestResult
	{
		/// <summary>
		/// The uuid is the id used later to fetch the print result.
		/// </summary>
		public string uuid { get; set; } = "";
		public string status { get; set; } = "";
	}
}
