namespace DRADELIN.Base.Integration.AtolOnline
{
	/// <summary>
	/// Результат обработки запроса AtolOnline на получение токена авторизации
	/// </summary>
	public class GetTokenRequestResult : RequestResult
	{
		/// <summary>
		/// Токен
		/// </summary>
		public string token { get; set; } = "";
	}
}
