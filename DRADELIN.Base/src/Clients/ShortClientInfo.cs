namespace DRADELIN.Base.Clients
{
	/// <summary>
	/// Клиент, найденный при проверке по перечням Росфинмониторинга
	/// </summary>
	public class ShortClientInfo
	{
		public long Id { get; set; } = -1;
	}
}
