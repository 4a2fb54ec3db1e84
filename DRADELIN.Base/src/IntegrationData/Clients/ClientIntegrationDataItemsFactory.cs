using System.Linq;
using System.Text;
using DRADELIN.Base.Common.MyTasks;
using System.Data;

namespace DRADELIN.Base.IntegrationData.Clients
{
    /// <summary>
    /// Фабрика элементов Данные для интеграции с другой системой для клиентов
    /// </summary>
    public class ClientIntegrationDataItemsFactory : DefaultMyVerySmartTaskItemsFactory<ClientIntegrationData, long>
    {

        protected override string TableName
        {
            get
            {
                return ClientIntegrationData.TableName;
            }
        }




        /// <summary>
        /// Получение сущности по коду клиента и внутреннему коду
        /// </summary>
        /// <param name="clientId">Код клиента (если null - не учитывать)</param>
        /// <param name="code">Код в системе (если null - не учитывать)</param>
        public ClientIntegrationData Get(long? clientId, string code, IDbTransaction transaction)
        {
            // A null clientId or code leaves that condition out. With both null, the filter has no
            // conditions and the first row read is returned.
            MyTaskFilter filter = this.NewFilter;

            var sb = new StringBuilder();

            AppendFilter<long>(filter, sb, clientId, null, DRADELIN.Base.Common.OldTasks.Conditions.Equal, "ClientId",
                            new[] { "ClientId" });

            AppendFilter<string>(filter, sb, code, null, DRADELIN.Base.Common.OldTasks.Conditions.Equal, "WebUiIntegrationCode",
                            new[] { "WebUiIntegrationCode" });

            filter.AdditionalFilter += sb.ToString();


            // Only the first match is read; with no match the result is null.
            filter.Skip = 0;
            filter.Take = 1;

            return this.GetByFilter(filter, transaction)?.FirstOrDefault();
        }

        /// <summary>
        /// Получение сущности по коду клиента (код клиента уникален)
        /// </summary>
        public ClientIntegrationData GetByClient(long clientId, IDbTransaction transaction)
        {
            return this.Get(clientId, null, transaction);
        }

        /// <summary>
        /// Получение сущности по внутреннему коду (код клиента уникален)
        /// </summary>
        public ClientIntegrationData GetByCode(string code, IDbTransaction transaction)
        {
            return this.Get(null, code, transaction);
        }
    }
}
