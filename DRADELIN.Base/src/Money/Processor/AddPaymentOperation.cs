/*
 * Records one payment operation and spreads its money over payment records in a single
 * transaction, and lists the validation fields of the contract money forms. Execute first creates
 * the operation, with In or Out by the sign of factPaymentSum. A negative sum is paid out of the
 * enabled internal sources. Any part they cannot cover goes under the prepayment or client deposit
 * category. A positive sum pays penalties and then the listed calculations, using the received
 * money first and internal money only for the shortfall, then sends any leftover to incoming
 * internal sources or prepayment. Every payment is tied to the operation, which is recalculated
 * last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Money.Peny;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Money.Processor
{
    /// <summary>
    /// Операция оплаты: принятые из источника деньги и деньги внутренних источников (лицевой счет клиента, предоплата,
    /// депозит, бонусы) разносятся по начислениям (сначала пени, затем начисления от старых к новым); остаток
    /// зачисляется на внутренние источники, а без них - в предоплату по договору или на лицевой счет клиента.
    /// Отрицательная сумма - выдача денег из внутренних источников через источник.
    /// </summary>
    public class AddPaymentOperation : ValidationProcessor
    {
        /// <summary>
        /// Поля форм операций с деньгами договора: филиал, комментарий, суммы (больше нуля) и коды источников
        /// (0 - касса, поэтому не отрицательные) своей формы
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // The branch fields in the switch below are appended after these two, which are common
            // to every form.
            var fields = new List<FieldValidResult>
            {
                new FieldValidResult {FieldCode = "CurrentFilial", FieldTitle = "Филиал", FieldType = FieldType.Long, ValidationValueType = ValidationValueType.Greater0},
                new FieldValidResult {FieldCode = "txtComment", FieldTitle = "Комментарий", FieldType = FieldType.String, IsRequired = false, ValidationValueType = ValidationValueType.None}
            };
            // An unknown function name throws instead of returning only the common fields, so
            // every new form must get its own case here.
            switch (functionName)
            {
                case "ContractMoneyApi.PrepaymentIn":
                    fields.AddRange(SumAndSource("txtSumPrepaymentIn", "ddlSourcePrepaymentIn", ValidationValueType.Greater0));
                    break;
                case "ContractMoneyApi.PrepaymentOut":
                    fields.AddRange(SumAndSource("txtSumPrepaymentOut", "ddlSourcePrepaymentOut", ValidationValueType.Greater0));
                    break;
                case "ContractMoneyApi.AddPay":
                    fields.AddRange(SumAndSource("txtSumAddPay", "ddlSourceAddPay", ValidationValueType.Greater0));
                    break;
                case "ContractMoneyApi.ReturnAndPay":
                    // ReturnAndPay has two sum-and-source pairs, so each sum may be zero; the
                    // single-sum forms require a sum above zero.
                    fields.AddRange(SumAndSource("txtSumCrossPayPrepayment", "ddlSourceCrossPayPrepayment", ValidationValueType.NotNegative));
                    fields.AddRange(SumAndSource("txtSumCrossPayServices", "ddlSourceCrossPayServices", ValidationValueType.NotNegative));
                    break;
                default:
                    throw new NotImplementedException("Не найдена реализация для проверки: " + functionName);
            }
            return fields;
        }

        /// <summary>
        /// Always yields the sum field first and then its source field; the source may be zero but
        /// not negative.
        /// </summary>
        private static IEnumerable<FieldValidResult> SumAndSource(string sumCode, string sourceCode, ValidationValueType sumValidation)
        {
            yield return new FieldValidResult {FieldCode = sumCode, FieldTitle = "Сумма", FieldType = FieldType.Long, ValidationValueType = sumValidation};
            yield return new FieldValidResult {FieldCode = sourceCode, FieldTitle = "Источник", FieldType = FieldType.Long, ValidationValueType = ValidationValueType.NotNegative};
        }

        public static Operation Execute(long userId, string userName, List<long> calculationIds, long filialId, long companyId,
            BaseDogovor contract, ClientInfo client, string description, string comment, SourceObject source, double factPaymentSum,
            DateTime paymentDate, List<InnerSumInfo> innerSums, bool automatic, long externalPaymentId, List<CalculatedPeny> penyByCalculations,
            IDbTransaction transaction, out string message, bool debugLog = false)
        {
            // Both checks run before any transaction is opened, so a missing filial or source
            // creates no records.
            if (filialId <= 0) throw new Exception("не указан филиал для проведения оплаты");
            if (source == null) throw new Exception("не указан источник денежных средств");

            var log = "";
            // Every record below is created through the transaction t that
            // TransactionHelper.InTransaction supplies for the caller's transaction, so an
            // exception thrown inside leaves the lambda before the operation is returned.
            var result = TransactionHelper.InTransaction(t =>
            {
                var userTypes = contract?.GetUserTypes(t);
                // A filial missing from the buffer still passes, with an empty title.
                var filialTitle = Filials.Config.FilialsBuffer.ContainsKey(filialId) ? Filials.Config.FilialsBuffer[filialId].Title : "";
                // The operation stores the absolute amount; whether money goes in or out is
                // carried only by the direction.
                var operation = new OperationItemsFactory().AddOperation(userId, userName, paymentDate,
                    factPaymentSum >= 0 ? MoneyDirection.In : MoneyDirection.Out, source, OperationTypes.Payment, filialId, filialTitle, companyId,
                    -1, contract?.ItemID ?? -1, contract?.ItemID ?? -1, contract?.StringNumber ?? "", contract?.FamilyCode ?? "",
                    contract?.ContractTypeName ?? "", client, Math.Abs(factPaymentSum), description, comment, 0, "", "", -1, false, null, false, "", t);
                // AddOperation takes no external payment id, so it is set afterwards and saved
                // with a separate update that throws on failure.
                if (externalPaymentId > 0)
                {
                    operation.ExternalPaymentId = externalPaymentId;
                    if (!operation.UpdateTask((System.Data.SqlClient.SqlTransaction)t)) throw new Exception("ошибка обновления операции оплаты");
                }

                // Only enabled entries with a non-zero FlowSum take part. A negative FlowSum marks
                // a source that gives money, and a positive one marks a source that receives the
                // leftover.
                var inner = (innerSums ?? new List<InnerSumInfo>()).Where(x => x.Enabled && x.FlowSum != 0).ToList();

                // Captures contract, client, date, user types and the operation. It rounds the sum
                // to two places, ties the payment to operation.Id, and appends its parameters to
                // the log that is returned only in debug mode.
                PayTask AddPay(MoneyDirection direction, SourceObject paySource, long categoryId, string subCategory, double sum, string text)
                {
                    var pay = new PaymentItemsFactory().AddPayment(direction, "", contract, null, client, paymentDate, userTypes, categoryId,
                        subCategory ?? "", userId, userName, text, Math.Round(sum, 2), 1, "", paySource, filialId, companyId, false, null, false,
                        operation.Id, 0, t);
                    log += pay.GetPaymentParams(Environment.NewLine);
                    return pay;
                }

                if (factPaymentSum < 0)
                {
                    // выдача: деньги уходят из внутренних источников через источник
                    var toGive = Math.Round(Math.Abs(factPaymentSum), 2);
                    // For example, giving out 500 with an internal source whose maximum is 300
                    // takes 300 from it, which leaves 200.
                    foreach (var sum in inner.Where(x => x.FlowSum < 0))
                    {
                        var part = Math.Min(sum.ToPaymentMaxSum, toGive);
                        if (part <= 0) continue;
                        AddPay(MoneyDirection.Out, source, GetInnerCategoryId(sum.SourceType), "", part, description);
                        toGive = Math.Round(toGive - part, 2);
                    }
                    // The 200 left over in that example is paid out under contract prepayment, or
                    // under client deposit when there is no contract.
                    if (toGive > 0)
                        AddPay(MoneyDirection.Out, source, contract != null ? PaysStandartCategories.ContractPrepayment : PaymentCategories.Config.PaysCategoryClientsDeposit, "", toGive, description);
                }
                else
                {
                    // начисления к оплате: сначала пени, затем начисления по дате учета
                    var calcFactory = new CalculationItemsFactory();
                    var calculations = new List<CalculationInfo>();
                    // Penalties become new calculations added before the listed ones, so they are
                    // always paid first; entries with a zero or negative sum are skipped.
                    foreach (var peny in (penyByCalculations ?? new List<CalculatedPeny>()).Where(x => x.PenySum > 0))
                    {
                        calculations.Add(calcFactory.AddCalculation(filialId, companyId, MoneyDirection.In, "", contract, null, client, paymentDate, false,
                            userTypes, PaysStandartCategories.DogovorPeny, "", userId, userName, peny.MoneyDescription ?? "", "", peny.PenySum, 1, "",
                            peny.DelayDate, peny.PaymentDate, -1, "", 0, operation.Id, OperationTypes.Payment, t));
                    }
                    // Existing calculations are paid from the oldest accounting date onward, with
                    // Id deciding ties.
                    if (calculationIds != null && calculationIds.Count > 0)
                        calculations.AddRange(calcFactory.GetCalculations(calculationIds, t).OrderBy(x => x.AccountingDate).ThenBy(x => x.Id));

                    var fact = Math.Round(factPaymentSum, 2);
                    // Calculations with a negative ToPaymentSum add nothing to the amount needed.
                    var needed = Math.Round(calculations.Sum(x => Math.Max(x.ToPaymentSum, 0)), 2);

                    // деньги внутренних источников берутся только на недостающую сумму
                    var fromInner = 0d;
                    foreach (var sum in inner.Where(x => x.FlowSum < 0))
                    {
                        // Internal money covers only the shortfall: with needed 1000 and fact 700,
                        // a source whose maximum is 500 gives 300 and later sources give nothing.
                        var part = Math.Min(sum.ToPaymentMaxSum, Math.Round(needed - fact - fromInner, 2));
                        if (part <= 0) continue;
                        AddPay(MoneyDirection.Out, SourcesManager.InnerSource, GetInnerCategoryId(sum.SourceType), "", part, sum.SumTypeName + ": " + description);
                        fromInner = Math.Round(fromInner + part, 2);
                    }

                    // For example, with fact 700 and fromInner 300, a calculation owing 400 takes
                    // 400 from the source. The next, owing 600, takes the remaining 300 from the
                    // source and 300 from internal money.
                    foreach (var calculation in calculations)
                    {
                        var toPay = Math.Round(calculation.ToPaymentSum, 2);
                        // Calculations already paid or overpaid are skipped and are not
                        // recalculated.
                        if (toPay <= 0) continue;
                        // сначала деньги источника, затем внутренних источников
                        var fromFact = Math.Min(fact, toPay);
                        var fromInnerPart = Math.Min(fromInner, Math.Round(toPay - fromFact, 2));
                        if (fromFact > 0)
                            LinkToCalculation(AddPay(MoneyDirection.In, source, calculation.CategoryId, calculation.SubCategory, fromFact, description), calculation, t);
                        if (fromInnerPart > 0)
                            LinkToCalculation(AddPay(MoneyDirection.In, SourcesManager.InnerSource, calculation.CategoryId, calculation.SubCategory, fromInnerPart, description), calculation, t);
                        fact = Math.Round(fact - fromFact, 2);
                        fromInner = Math.Round(fromInner - fromInnerPart, 2);
                        if (fromFact > 0 || fromInnerPart > 0) calculation.RecalcCalculation(t);
                        // The loop stops once both received and internal money are used up, which
                        // leaves later calculations untouched.
                        if (fact <= 0 && fromInner <= 0) break;
                    }

                    // остаток принятых денег - на внутренние источники, иначе в предоплату (лицевой счет)
                    foreach (var sum in inner.Where(x => x.FlowSum > 0))
                    {
                        var part = Math.Min(sum.FlowSum, fact);
                        if (part <= 0) continue;
                        AddPay(MoneyDirection.In, source, GetInnerCategoryId(sum.SourceType), "", part, sum.SumTypeName + ": " + description);
                        fact = Math.Round(fact - part, 2);
                    }
                    // Anything still left goes under contract prepayment, or under client deposit
                    // when there is no contract.
                    if (fact > 0)
                        AddPay(MoneyDirection.In, source, contract != null ? PaysStandartCategories.ContractPrepayment : PaymentCategories.Config.PaysCategoryClientsDeposit, "", fact, description);
                }

                // Runs after all payments exist, so the operation reflects every payment created
                // above.
                operation.RecalcOperation(t);
                return operation;
            }, transaction);

            // The log is built on every call but handed back only when debugLog is set.
            message = debugLog ? log : "";
            return result;
        }

        /// <summary>
        /// Sets the calculation id on an already created payment and saves it. A failed save throws
        /// with the payment's LastError, which stops Execute before the operation is recalculated.
        /// </summary>
        private static void LinkToCalculation(PayTask payment, CalculationInfo calculation, IDbTransaction transaction)
        {
            payment.CalculationId = calculation.Id;
            if (!payment.Update(transaction)) throw new Exception("ошибка привязки платежа к начислению: " + payment.LastError);
        }

        /// <summary>
        /// Категория платежей внутреннего источника
        /// </summary>
        private static long GetInnerCategoryId(InnerSourceTypes type)
        {
            // Any source type not listed here falls back to contract prepayment.
            switch (type)
            {
                case InnerSourceTypes.ClientAccount:
                    return PaymentCategories.Config.PaysCategoryClientsDeposit;
                case InnerSourceTypes.ContractDeposit:
                    return PaysStandartCategories.DogovorDeposit;
                case InnerSourceTypes.ClientBonuses:
                    return PaymentCategories.Config.PaysCategoryClientBonus;
                default:
                    return PaysStandartCategories.ContractPrepayment;
            }
        }
    }
}
