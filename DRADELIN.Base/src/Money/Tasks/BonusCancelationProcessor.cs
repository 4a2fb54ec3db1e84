/*
 * Writes off bonus balances whose validity period has ended. It reads every expired, not yet
 * canceled bonus income together with all same-category movements of that client made between the
 * income and its expiry, nets incomes against spends per client, and issues an outgoing bonus
 * emission for any positive remainder. Reading happens in one transaction and each client's
 * write-off and flagging in its own; incomes with nothing left are flagged in a final transaction.
 * Every handled income ends with BonusCanceled = 1, so the next Run skips it.
 */
namespace DRADELIN.Base.Money.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    using OBBELOR.Libs;

    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Common.Transactions;

    /// <summary>
    /// Обработчик аннулирующий бонусы, для которых истек
    /// срок годности
    /// </summary>
    public class BonusCancelationProcessor
    {
        /// <summary>
        /// Запуск
        /// </summary>
        public static void Run()
        {
            // Filled inside the first transaction and consumed after it closes, so the database
            // read and the per-client writes run in separate transactions.
            var bonuses = new List<BonusRowDTO>();
            DRADELIN
                .Base
                .Common
                .Transactions
                .TransactionHelper
                .InTransaction(
                    t =>
                        {
                            // Each expired income o is joined to every row n of the same category
                            // and client created from o's creation up to o's expiry. When o was
                            // created before its expiry it matches itself, and that self row later
                            // identifies the income; the other joined rows with Out direction are
                            // the spends made during its validity.
                            var sqlCommand = new SqlCommand(@"select o.id primaryId, o.floatSumm sumIn, o.dogovorClientId clientId, o.filialId bonusFilialId, o.companyId bonusCompanyId, n.id leftId, n.floatSumm sumOut, n.payDirection leftPayDirection from a2_tasks o left join a2_tasks n on (o.objectid_1 = n.objectid_1 and o.dogovorClientId = n.dogovorClientId) where o.BonusBeforeDate > @minDate and o.BonusBeforeDate < @currentDate and o.BonusCanceled = 0 and " + $"o.objectType = {(int)PayTypes.Pay} and o.payDirection = {(int)MoneyDirection.In}  and " + $"o.objectid_1 = {DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientBonus} and " + "n.factCreationDate >= o.factCreationDate and n.factCreationDate < o.BonusBeforeDate", t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

                            sqlCommand.Parameters.AddWithValue("@minDate", DateTime2.MinSystemDate);
                            // Only incomes whose BonusBeforeDate is later than the system minimum
                            // date and earlier than now are read, so rows carrying the minimum
                            // date as expiry are never canceled.
                            sqlCommand.Parameters.AddWithValue("@currentDate", DateTime.Now);
                            var reader = sqlCommand.ExecuteReader();
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    var bonus = new BonusRowDTO();
                                    bonus.ClientId = Convert.ToInt64(reader["clientId"]);
                                    bonus.FilialId = Convert.ToInt64(reader["bonusFilialId"]);
                                    bonus.CompanyId = Convert.ToInt64(reader["bonusCompanyId"]);
                                    bonus.PrimaryId = Convert.ToInt64(reader["primaryId"]);
                                    bonus.BonusSumIn = Convert.ToDouble(reader["sumIn"]);
                                    // leftId is the joined row n; comparing it with PrimaryId
                                    // tells the self row apart from the spend rows.
                                    bonus.LeftId = Convert.ToInt64(reader["leftId"]);
                                    bonus.LeftPayDirection = (MoneyDirection)Convert.ToInt32(reader["leftPayDirection"]);

                                    /* значит и сумма выбыла */
                                    if (reader["sumOut"] != null && !(reader["sumOut"] is DBNull))
                                    {
                                        // BonusSumOut stays 0 when sumOut is NULL, so such a row
                                        // adds nothing to the spent total.
                                        bonus.BonusSumOut = Convert.ToDouble(reader["sumOut"]);
                                    }
                                    bonuses.Add(bonus);
                                }
                            }

                            reader.Close();
                        });

            // Collects the incomes of clients whose spends cover their incomes; these need no
            // write-off but must still be flagged.
            var markAsCanceledIds = new List<long>();

            /* группируем по покупателям, чтобы провести обработку для каждого покупателя отдельно */
            foreach (var gr in bonuses.GroupBy(x => x.ClientId))
            {
                /* код покупателя */
                var clientId = gr.Key;
                /* строки прихода, еще существующие (выбранные), которые еще не были использованы */
                var existsExpensesBonusRows = gr.Where(x => x.LeftPayDirection == MoneyDirection.Out && !(x.PrimaryId == x.LeftId)).GroupBy(x => x.LeftId).Select(x => x.First()).ToList();
                /* код филиала прихода бонуса */
                var filialId = gr.Select(x => x.FilialId).Distinct().First();
                /* код компании прихода бонуса */
                var companyId = gr.Select(x => x.CompanyId).Distinct().First();
                /* строки прихода, существующие на текущий момент времени */
                var inBonuses = gr.Where(x => x.PrimaryId == x.LeftId).Select(x => x.PrimaryId).Distinct().ToList();
                /* сумма всех приходов бонусов */
                var inBonusesSum = gr.Where(x => x.PrimaryId == x.LeftId).Sum(x => x.BonusSumIn);
                /* сумма расходов по бонусам */
                var outBonusesSum = existsExpensesBonusRows.Sum(x => x.BonusSumOut);
                
                /* дельта */
                var delta = inBonusesSum - outBonusesSum;

                // Worked example: a client has expired incomes of 500 and 300, plus spends of 200
                // and 100 made in their windows, with each spend joined to both incomes.
                // Deduplication by LeftId keeps spends at 300, the self rows give 800, and a delta
                // of 500 is written off. Had the spends reached 800 or more, delta would be zero
                // or negative and nothing would be emitted.
                if (delta > 0)
                {
                    DRADELIN
                        .Base
                        .Common
                        .Transactions
                        .TransactionHelper
                        .InTransaction(
                            t =>
                                {
                                    // The emission and the following flag update run on the same
                                    // transaction t. The whole remainder goes to the filial and
                                    // company of the client's first row, even when the incomes
                                    // came from several.
                                    Money.Processor.BonusEmission.Execute(
                                        -1L,
                                        "system",
                                        MoneyDirection.Out,
                                        delta,
                                        DateTime2.MinSystemDate,
                                        "Обнуление неиспользованных бонусов",
                                        "Возврат бонусов компании",
                                        "Списание неиспользованных бонусов",
                                        clientId,
                                        filialId,
                                        companyId,
                                        t);

                                    // Flags every income of this client and stamps
                                    // BonusCancelationDate, which the later bulk update for
                                    // non-positive deltas does not set.
                                    var sqlCommand = new SqlCommand("update a2_tasks set BonusCanceled = 1, BonusCancelationDate = @nowDate where id in (" + string.Join(",", inBonuses) + ")", t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                                    sqlCommand.Parameters.AddWithValue("@nowDate", DateTime.Now);
                                    sqlCommand.ExecuteNonQuery();
                                });
                }
                else
                {
                    // Spends equal or exceed incomes, so there is nothing to write off; these ids
                    // are only flagged later, without a cancelation date.
                    markAsCanceledIds.AddRange(inBonuses);
                }
            }

            /* то, что не получилось аннулировать, помечаем на аннулирование, чтобы в следующий раз не искать */
            DRADELIN
                .Base
                .Common
                .Transactions
                .TransactionHelper
                .InTransaction(
                    t =>
                        {
                            /* по 100 штук из-за разрядности */
                            foreach (var acrData in Utils.CommonTools.SplitArray(markAsCanceledIds, 100))
                            {
                                // All chunks run in one transaction, one UPDATE per chunk of up to
                                // 100 ids.
                                var sqlCommand = new SqlCommand("update a2_tasks set BonusCanceled = 1 where id in (" + string.Join(",", acrData) + ")", t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                                sqlCommand.ExecuteNonQuery();
                            }
                        });
        }

        /// <summary>
        /// DTO с данными о бонусе
        /// </summary>
        public class BonusRowDTO
        {
            /// <summary>
            /// Код покупателя
            /// </summary>
            public long ClientId { get; set; }

            /// <summary>
            /// Код строки прихода бонуса
            /// </summary>
            public long PrimaryId { get; set; }

            /// <summary>
            /// Cумма бонуса
            /// </summary>
            public double BonusSumIn { get; set; }

            /// <summary>
            /// Cумма бонуса
            /// </summary>
            public double BonusSumOut { get; set; }

            /// <summary>
            /// Код филиала
            /// </summary>
            public long FilialId { get; set; }

            /// <summary>
            /// Код компании
            /// </summary>
            public long CompanyId { get; set; }

            /// <summary>
            /// Код согласованной строки
            /// </summary>
            public long LeftId { get; set; }

            /// <summary>
            /// Направление движения в согласованной строки
            /// </summary>
            public MoneyDirection LeftPayDirection { get; set; }
        }
    }
}
