/*
 * Creates a partner calculation from a partner's calculations and payments over a period. It first
 * checks the transaction, the filial, the company and the configured partner payment category,
 * then loads the partner's calculation and payment rows inside the given transaction and nets
 * their CalculatedPartnerSum. In single-calculation mode it records one operation and then one
 * calculation linked to that operation's id and type. It then stamps the new calculation id onto
 * the loaded rows in a2_tasks through UpdatePartnerObjectsState and recalculates the partner's
 * money balance. The per-row mode is not implemented and throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Utils;
using static DRADELIN.Base.Companies.Config;
using static DRADELIN.Base.Filials.Config;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;

namespace DRADELIN.Base.Money.Processor
{
    /// <summary>
    /// действие для создания партнерских начислений по авансовому отчету партнера
    /// </summary>
    public class CreatePartnerCalculations
    {
        /// <summary>
        /// действие для создания партнерских начислений по авансовому отчету партнера
        /// </summary>
        /// <param name="userId">ид пользователя</param>
        /// <param name="userName">ФИО пользователя</param>
        /// <param name="filialId">ИД филиала учета</param>
        /// <param name="companyId">ИД компании учета</param>
        /// <param name="partnerId">ид партнера</param>
        /// <param name="filteredBeginDate">дата начала периода</param>
        /// <param name="filteredEndDate">дата окончания периода</param>
        /// <param name="filteredFilialId">ид филиала для фильтрации строк, если задано -1, то строки по всем филиала</param>
        /// <param name="operationComment">комментарий операции</param>
        /// <param name="createSingleCalculaton">true создать одно начисление, false - создать отдельное начисление для каждой строки?</param>
        /// <param name="transaction">транзакция</param>
        public static void Execute(long userId, string userName, long filialId, long companyId, long partnerId, DateTime filteredBeginDate, DateTime filteredEndDate, long filteredFilialId, string operationComment, bool createSingleCalculaton, IDbTransaction transaction)
        {
            // The caller must supply the transaction; a null one is rejected before any lookup or
            // write happens.
            if (transaction == null)
                throw new Exception("не задана транзакция");

            if (!FilialsBuffer.ContainsKey(filialId))
                throw new Exception("указанный филиал не существует: " + filialId);

            if (!CompaniesBuffer.ContainsKey(companyId))
                throw new Exception("указаная компания не существует: " + companyId);

            // The partner payment category comes from configuration with 0 as the fallback, and
            // any value not above 0 stops the action before the transaction body runs.
            long partnerCategoryId = CommonTools.GetLong(Config.PartnerPaymentCategoryId, 0);

            if (partnerCategoryId <= 0)
                throw new Exception("категория для создания начисления партнеру не задана");

            TransactionHelper.InTransaction(t =>
            {
                // Both lookups take the same partner, period and filial filter (-1 meaning all
                // filials), so the calculation and payment sets describe the same report.
                var calculations = new CalculationItemsFactory().GetCalculationsForPartner(new List<long> { partnerId }, true, filteredBeginDate, filteredEndDate, filteredFilialId, t);
                var payments = new PaymentItemsFactory().GetPaymentsForPartner(new List<long> { partnerId }, true, filteredBeginDate, filteredEndDate, filteredFilialId, t);

                List<IMoney> moneyObjects = new List<IMoney>();

                // Either lookup may return null; only non-null results are merged into the common
                // IMoney list.
                if (calculations != null)
                    moneyObjects.AddRange(calculations);

                if (payments != null)
                    moneyObjects.AddRange(payments);

                // Sorting by accounting date, newest first, does not change the sum computed
                // below.
                moneyObjects = moneyObjects.OrderByDescending(x => x.AccountingDate).ToList();

                //если надо создавать по одному общему начислению
                if (createSingleCalculaton)
                {
                    // Calculation and payment rows are netted by their CalculatedPartnerSum; for
                    // example, rows of 1500 and -2000 give -500.
                    double calcSum = moneyObjects.Sum(x => x.CalculatedPartnerSum);

                    //для нулевой суммы не создаем начисление
                    if (calcSum == 0)
                        throw new Exception("текущая сумма к разнесению равна 0");

                    // The sign picks the direction and the absolute value becomes the amount: a
                    // positive sum goes Out and a negative one comes In, so the -500 example
                    // becomes an In operation and calculation of 500.
                    MoneyDirection operationMoneyDirection = MoneyDirection.Undefined;
                    if (calcSum > 0)
                        operationMoneyDirection = MoneyDirection.Out;
                    else
                        operationMoneyDirection = MoneyDirection.In;

                    // The description always starts with the period in the default date format,
                    // and the caller's comment is added after a comma only when it is not empty.
                    string fullOperationComment = "Период начисления: " + filteredBeginDate.ToString(Base.Config.DefaultDateFormat) +
                                                  "-" + filteredEndDate.ToString(Base.Config.DefaultDateFormat);

                    if (!string.IsNullOrEmpty(operationComment))
                    {
                        fullOperationComment += ", " + operationComment;
                    }

                    // The partner is loaded as a client and passed as the object reference of both
                    // the operation and the calculation, and its balance is recalculated at the
                    // end.
                    var client = new ClientItemsFactory().GetById(partnerId, t);

                    // создаем операцию
                    var operation = new OperationItemsFactory().AddOperation(
                        userId: userId, userName: userName, operationDate: DateTime.Now,
                        moneyDirection: operationMoneyDirection, source: null,
                        operationType: OperationTypes.PartnerCalculations,
                        filialId: filialId, filialTitle: FilialsBuffer[filialId].Title,
                        companyId: companyId,
                        dogovorId: -1, carId: -1, tripId: -1,
                        dogovorNumber: "", carNumber: "", tripNumber: "",
                        objectReference: client, sum: Math.Abs(calcSum),
                        title: "Создание партнерского начисления", description: fullOperationComment, status: 0,
                        source_name: "", source2: "",
                        calculationId: -1, isContinueOperation: false,
                        previousOperation: null,
                        mustBeExported: false, xmlData: "",
                        t: t);

                    // создаем партнерское начисление
                    var partnerCalculation = new CalculationItemsFactory().AddCalculation(
                            filialId, companyId, operationMoneyDirection,
                            "", null, null,
                            client,
                            DateTime.Now, false, null, partnerCategoryId,
                            "", userId, userName,
                            fullOperationComment,
                            "", Math.Abs(calcSum), 1,
                            "", filteredBeginDate, filteredEndDate,
                            -1, "", 0,
                            operation.Id, operation.OperationType,
                            t
                        );

                    // выставляем индикатор наличия начисления в строках начислений и оплат
                    UpdatePartnerObjectsState(
                        calculations.Select(x => x.Id).ToList().SplitArray(100),
                        partnerCalculation.Id, t);

                    // Payment rows get the same calculation id as the calculation rows above, in
                    // batches made by SplitArray(100); both sets of ids are updated in the
                    // a2_tasks table.
                    UpdatePartnerObjectsState(
                        payments.Select(x => x.Id).ToList().SplitArray(100),
                        partnerCalculation.Id, t);

                    // The balance is recalculated last, after the operation, the calculation and
                    // the row markers have been written in the same transaction.
                    client.RecalcMoneyBalance(t, false);
                }
                else
                    throw new Exception("функция находится в стадии разработки");

            }, transaction);
        }

        /// <summary>
        /// обновление индикатора наличия партнерского начисления в строках авансового отчета
        /// </summary>
        /// <param name="ids">список ид объектов</param>
        /// <param name="calculationId">ид партнерского начисления</param>
        /// <param name="t">транзакция</param>
        private static void UpdatePartnerObjectsState(List<List<long>> ids, long calculationId, IDbTransaction t)
        {
            // Each batch of ids becomes one UPDATE statement, so the number of statements follows
            // the number of batches rather than the number of rows.
            foreach (var list in ids)
            {
                // The calculation id and the row ids are long values joined into the statement
                // text, and the statement sets PartnerCalculationId on every listed a2_tasks row.
                string query = $@"update a2_tasks set PartnerCalculationId = {calculationId} where id in (" + string.Join(",", list) + ")";
                // The command runs on the transaction's own connection and is enlisted in that
                // transaction, which SqlClient requires for commands on a connection that has an
                // open transaction.
                var cmd = new SqlCommand(query, t.Connection as SqlConnection);
                cmd.Transaction = t as SqlTransaction;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
