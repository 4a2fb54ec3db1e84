/*
 * Gives each client a six-character web UI integration code and maps a code back to its client id.
 * One lazily created instance holds the string generator and data-items factory. GetOrCreateCode
 * reads, inserts or updates the client's record inside the caller's transaction, while GetClientId
 * looks a record up by code.
 */
using System;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.String;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.IntegrationData.Clients
{
	public class ClientWebUiIntegrationDataManager
	{
		private static ClientWebUiIntegrationDataManager _instance;

		public static ClientWebUiIntegrationDataManager Instance => _instance ?? (_instance = new ClientWebUiIntegrationDataManager());

		private IStringGenerator Generator { get; } = EnAlphabeticStringGenerator.Create();
		private ClientIntegrationDataItemsFactory Factory { get; } = new ClientIntegrationDataItemsFactory();

		private const int CodeLength = 6;

		private ClientWebUiIntegrationDataManager()
		{
		}
		
		public string GetOrCreateCode(long clientId, [NotNull] IDbTransaction transaction)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException(nameof(transaction));
			}
			var integrationData = Factory.GetByClient(clientId, transaction);
			var code = integrationData?.WebUiIntegrationCode;
			// An existing non-empty code is returned without any write; otherwise the loop repeats
			// until a code is stored.
			while (string.IsNullOrEmpty(code))
			{
				code = Generator.CreateString(CodeLength);
				// A code already held by another record is discarded and a new one drawn.
				if (Factory.GetByCode(code, transaction) != null)
				{
					code = null;
					continue;
				}
				// Without a record one is inserted; a record with an empty code is updated
				// instead.
				if (integrationData == null)
				{
					var data = Factory.Create();
					data.ClientId = clientId;
					data.WebUiIntegrationCode = code;
					Factory.Add(data, transaction);
					integrationData = data;
				}
				else
				{
					integrationData.ClientId = clientId;
					integrationData.WebUiIntegrationCode = code;
					Factory.Modify(integrationData, transaction);
				}
				code = integrationData.WebUiIntegrationCode;
			}
			return code;
		}

		public long? GetClientId(string code, IDbTransaction transaction)
		{
			if (code == null)
			{
				return null;
			}
			// Yields null when no record has this code.
			return TransactionHelper.InTransaction(t => Factory.GetByCode(code, t), transaction)?.ClientId;
		}
	}
}
