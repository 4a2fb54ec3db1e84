namespace DRADELIN.Base.Clients
{
	/// <summary>
	/// Токен рекуррентного платежа клиента в сервисе (по юр. лицу)
	/// </summary>
	public class ClientServiceToken
	{
		/// <summary>
		/// Код сервиса (например, TINKOFFASP)
		/// </summary>
		public string ServiceCode { get; set; } = "";

		/// <summary>
		/// Юр. лицо, через терминал которого привязан токен
		/// </summary>
		public long CompanyId { get; set; } = -1;

		public string Token { get; set; } = "";

		/// <summary>
		/// Код рекуррентного платежа в сервисе
		/// </summary>
		public string RecurentCode { get; set; } = "";
	}
}
