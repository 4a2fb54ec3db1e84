/*
 * Resolves an API input to the client it names by integration id.
 */
using DRADELIN.Base.Clients;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0
{
	public class Helpers
	{
		/// <summary>
		/// Null data passes a null id on, which is reported as ClientIdIsEmpty.
		/// </summary>
		public static ClientInfo GetDomClient(BasicClientInputDto data)
		{
			return GetDomClient(data?.ClientIntegrationId);
		}

		/// <summary>
		/// Throws ClientIdIsEmpty for a null or empty id, ClientIdNotFound when no client matches,
		/// and a plain Exception when the client's API access is disabled.
		/// </summary>
		public static ClientInfo GetDomClient(string integrationId)
		{
			if (string.IsNullOrEmpty(integrationId)) throw new InteractionApiException(ErrorCodes.ClientIdIsEmpty);

			var client = new ClientItemsFactory().GetByIntegrationId(integrationId);
			if (client == null) throw new InteractionApiException(ErrorCodes.ClientIdNotFound);
			if (client.APIDisabled) throw new System.Exception("клиенту запрещен доступ через API");

			return client;
		}
	}
}
