/*
 * Restores full sums on calculation rows whose discount has expired, then recalculates the
 * balances that depend on them. A first transaction reads the matching rows and loads the affected
 * clients and contracts. A second one rewrites the rows in chunks and afterwards recalculates each
 * contract and each client, so the recalculation sees the restored sums.
 */
namespace DRADELIN.Base.Money.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;

    using OBBELOR.Libs;

    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Utils;
    using DRADELIN.Base.PaymentCategories;

    /// <summary>
    /// Обработчик отменяющий скидки с позиций, у которых истекла дата действия скидки
    /// </summary>
    public class DiscountCancelationProcessor
    {
        /// <summary>
        /// Запуск
        /// </summary>
        public static void Run()
        {
            var clients = new List<ClientInfo>();
            var contracts = new List<BaseDogovor>();
            var calculationsIds = new List<List<long>>();

            // Picks calculations in state NotNeedPay whose discount is not yet canceled, is
            // positive and equals the current sum, with a discount date after the system minimum
            // and before midnight today. The DATEADD/DATEDIFF pair truncates getdate() to the day,
            // so a discount dated today stays in force until the next day's run.
            var whereQuery = $"objectType = {(int)PayTypes.Calculation} and " +
                             $"calculationState = {(int)PaymentResultStates.NotNeedPay} and " +
                             "DiscountCanceled = 0 and DiscountSum > 0 and DiscountSum = floatSumm and DiscountDate > @minDate and DiscountDate < DATEADD(dd, DATEDIFF(dd, 0, getdate()), 0)";
            TransactionHelper.InTransaction(
                t =>
                {
                    // Both dictionaries act as sets keyed and valued by the same id, so each
                    // client and contract is loaded and recalculated once, however many rows point
                    // to it.
                    var clientsDictionary = new Dictionary<long, long>();
                    var contractsDictionary = new Dictionary<long, long>();
                    var cashesIds = new List<long>();

                    var sqlCommand = new SqlCommand("select id, dogovorClientId, dogId, baseObjectType, SecondaryObjectId, SecondaryObjectType from a2_tasks where " + whereQuery, (SqlConnection)t.Connection);
                    sqlCommand.Parameters.AddWithValue("@minDate", DateTime2.MinSystemDate);
                    sqlCommand.Transaction = (SqlTransaction)t;
                    var reader = sqlCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        cashesIds.Add(Convert.ToInt64(reader["Id"]));

                        var clientId = Convert.ToInt64(reader["dogovorClientId"]);
                        if (!clientsDictionary.ContainsKey(clientId))
                        {
                            clientsDictionary.Add(clientId, clientId);
                        }

                        var contractId = Convert.ToInt64(reader["dogId"]);
                        var baseObjectType = Convert.ToInt16(reader["baseObjectType"]);
                        var secondaryObjectId = Convert.ToInt64(reader["SecondaryObjectId"]);
                        var secondaryObjectType = (BaseObjectTypes)Convert.ToInt16(reader["SecondaryObjectType"]);

                        /* в реализациях бывает без договоров, поэтому анализируем поля, чтобы узнать, можно ли использовать контракт */
                        var finalContractId = 0L;
                        /* договор в строке указан напрямую */
                        if (baseObjectType == (short)BaseObjectTypes.Contract)
                        {
                            finalContractId = contractId;
                        }
                        /* задан через родителя-сделку */
                        else if (secondaryObjectType == BaseObjectTypes.Contract)
                        {
                            finalContractId = secondaryObjectId;
                        }
                        // finalContractId stays 0 when neither the row nor its secondary object is
                        // a contract, and such a row adds no contract. For example, a row with
                        // baseObjectType Contract adds its dogId, while a row whose secondary
                        // object is a contract adds SecondaryObjectId.
                        if (finalContractId > 0 && !contractsDictionary.ContainsKey(finalContractId))
                        {
                            contractsDictionary.Add(finalContractId, finalContractId);
                        }
                    }
                    reader.Close();

                    clients = new ClientItemsFactory().GetByIds(clientsDictionary.Values, t).ToList();
                    contracts = new ContractItemsFactory().GetByIds(contractsDictionary.Values, t).ToList();
                    // Ids are split into chunks of 250 for the update transaction.
                    calculationsIds = CommonTools.SplitArray(cashesIds, 250);
                });

            TransactionHelper.InTransaction(
                t =>
                {
                    /* обновляем строки, если брать по 9000 id, то тогда возникают блокировки, страшно даже представить, что будет, если не использовать UPDLOCK */
                    foreach (var buffer in calculationsIds)
                    {
                        // Skips empty chunks, so no UPDATE with an empty IN list is built.
                        if (buffer.Count > 0)
                        {
                            /* перевод суммы в originalSum делаем в базе */
                            var command = new SqlCommand("update a2_tasks set floatSumm = OriginalSum, DiscountCanceled = 1, CancelDiscountDate = @currentDate  where id in (" + string.Join(",", buffer) + ")", (SqlConnection)t.Connection);
                            // CancelDiscountDate gets only today's date, without a time part.
                            command.Parameters.AddWithValue("@currentDate", DateTime.Now.Date);
                            command.Transaction = (SqlTransaction)t;
                            command.ExecuteNonQuery();
                        }
                    }

                    /* пересчитываем контракт */
                    foreach (var item in contracts)
                    {
                        // Contracts are recalculated after all rows are updated and within the
                        // same transaction, so their balances reflect the restored sums.
                        item.RecalcCurrentBalance(t, false, false);
                    }

                    /* пересчитываем клиента */
                    foreach (var item in clients)
                    {
                        // Clients come last, after their contracts' balances are recalculated.
                        item.RecalcMoneyBalance(t, false);
                    }
                });
        }
    }
}
