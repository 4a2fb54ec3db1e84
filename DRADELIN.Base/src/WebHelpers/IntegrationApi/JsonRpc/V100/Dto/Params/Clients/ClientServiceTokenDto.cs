using DRADELIN.Base.Clients;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Clients
{
	/// <summary>
	/// Модель токена по сервисному обслуживанию клиента
	/// </summary>
	public class ClientServiceTokenDto : ClientServiceToken
	{
		/// <summary>
		/// Наименование компании, чей клиент привязан токену
		/// </summary>
		public string CompanyName { get; set; } = "";
	}
}
