using OBBELOR.Libs;
using System;

namespace DRADELIN.Base.Integration.AtolOnline
{
	/// <summary>
	/// Результат обработки запроса AtolOnline
	/// </summary>
	public class RequestResult
	{
		/// <summary>
		/// Ошибка
		/// </summary>
		public RequestError error { get; set; } = null;

		/// <summary>
		/// Время ответа
		/// </summary>
		public DateTime timestamp { get; set; } = DateTime2.MinSystemDate;
	}
}
