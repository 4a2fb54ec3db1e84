/*
 * Stores a recurring-payment token on a client. Before any write it checks that the token's fields
 * are filled, that its company exists, and that the company has the named service enabled. The
 * token list is then rebuilt so the client keeps at most one token per service code and company,
 * and the client record is updated inside a transaction. The id-based overload loads the client in
 * that same transaction and delegates to the object overload.
 */
namespace DRADELIN.Base.Clients.Processor
{
    using Tortalor.Aquilon2.Core;
    using LANBEREX.Fields;
    using Clients;
    using Companies;
    using System;
    using System.Data;
    using System.Linq;
    using DRADELIN.Base.Common.Transactions;

    /// <summary>
    /// процессор установки токена рекурентного платежа для заведённого в системе клиента
    /// </summary>
    public class SetClientRequrentPaymentInfo
    { 
        /// <summary>
        /// установка токена рекурентного платежа для указанного клиента
        /// </summary>
        /// <param name="client">клиент</param>
        /// <param name="serviceToken">токен рекурентного платежа</param>
        /// <param name="transaction">транзакция</param>
        public static void Execute(ClientInfo client, ClientServiceToken serviceToken, IDbTransaction transaction = null)
        {
            if (client == null)
            {
                throw new Exception("Не передан клиент для установки токена рекуррентного платежа");
            }

            if (serviceToken == null)
            {
                throw new Exception("Не передан токен рекуррентного платежа");
            }

            // Token, service code and recurrent code must be non-empty, and CompanyId must be
            // positive; every failed check throws before the database is touched.
            if(string.IsNullOrEmpty(serviceToken.Token) || string.IsNullOrEmpty(serviceToken.ServiceCode) || string.IsNullOrEmpty(serviceToken.RecurentCode) || serviceToken.CompanyId <= 0)
            {
                throw new Exception("Заполнены не все поля токена рекуррентного платежа");
            }

            Company organization = CompaniesFactory.GetCompanyByIdFromBuffer(serviceToken.CompanyId);
            if (organization == null)
            {
                throw new Exception("юридическое лицо с кодом " + serviceToken.CompanyId + " не найдено");
            }

            // Only the one service code listed here is accepted, and only while the company's
            // matching integration flag is set. Any other code, including a differently cased one,
            // throws.
            switch(serviceToken.ServiceCode)
            {
                case "TINKOFFASP":
                    if (!organization.TKS_ASP_Enable)
                    {
                        throw new Exception("интеграция с сервисом TINKOFFASP выключена для указанного юр. лица");
                    }
                    break;
                default:
                    throw new Exception("передан неизвестный код сервиса привязки рекурентного платежа, допустимые значения: TINKOFFASP");
            }

            TransactionHelper.InTransaction(t =>
            {
                // Keeps every token that differs in service code or company and then appends the
                // new one. For example, a client holding tokens for companies 1 and 2 that
                // receives a new token for company 2 ends up with the company 1 token plus the new
                // one.
                var tokensExceptCurrent = client.ClientServiceTokens.Where(x => x.ServiceCode != serviceToken.ServiceCode || x.CompanyId != serviceToken.CompanyId).ToList();

                //сохраняем остальные токены и добавляем/перезаписываем текущий
                tokensExceptCurrent.Add(serviceToken);
                client.ClientServiceTokens = tokensExceptCurrent;

                // A false result from Update is turned into an exception that names the client's
                // id and display name.
                if (!client.DBItem.Update(t))
                {
                    throw new Exception($"Не удалось обновить клиента, ID: {client.ID}, DisplayName: {client.DisplayName}");
                }

            }, transaction);
        }
        
        /// <summary>
        /// установка токена рекурентного платежа для указанного клиента
        /// </summary>
        /// <param name="clientId">код клиента</param>
        /// <param name="serviceToken">токен рекурентного платежа</param>
        /// <param name="transaction">транзакция</param>
        public static void Execute(long clientId, ClientServiceToken serviceToken, IDbTransaction transaction = null)
        {
            // Rejects ids of zero or less before any lookup. If GetById finds no client, the
            // object overload throws its missing-client exception inside the same transaction.
            if (clientId <= 0)
            {
                throw new Exception("Не передан код клиента для установки токена рекуррентного платежа");
            }

            DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(t =>
            {
                var client = new ClientItemsFactory().GetById(clientId, t);

                Execute(client, serviceToken,  t);
                
            }, transaction);
        }

    }
}
