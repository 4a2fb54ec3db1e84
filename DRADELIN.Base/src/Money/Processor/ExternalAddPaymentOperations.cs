/*
 * Posts a payment received from an external source against given calculations, inside the caller's
 * transaction. It returns the payment operations it creates, and adds acquiring commission
 * payments when comissionPercent > 0. A single calculation may be paid partly. With several
 * calculations the sum must match their total, and they are split into one operation per linked
 * contract plus one operation for calculations without a contract. Commission is computed per
 * operation, and the last commission payment is then adjusted so the total equals the commission
 * on the whole sum.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Money.Processor
{
    /// <summary>
    /// Операции внешних по отношению к системе проведений денег
    /// Внешние источники: банк, Яндекс, платежное приложения
    /// </summary>
    public class ExternalAddPaymentOperations
    {
        /// <summary>
        /// Выполняет проведение денег
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userFio"></param>
        /// <param name="defaultFilialId">Филиал по умолчанию для претендующих на проведение</param>
        /// <param name="defaultCompanyId">Компания по умолчанию для претендующих на проведение</param>
        /// <param name="client">Клиент</param>
        /// <param name="source">Источник проведения</param>
        /// <param name="calculationsIds">Идентификаторы начислений претендующих на проведение. Можно указать как договорные так и внедоговорные начисления</param>
        /// <param name="sum">Сумма проведения</param>
        /// <param name="description">Описание</param>
        /// <param name="externalSource">Объект внешнего источника</param>
        /// <param name="transactionCode">Код транзакции в источнике</param>
        /// <param name="comissionPercent">Процент комиссии</param>
        /// <param name="transaction">Контекст транзакции</param>
        /// <returns>Возвращает список созданных операций</returns>
        public static List<Operation> Execute(long userId, string userFio, long defaultFilialId, long defaultCompanyId,
            ClientInfo client, SourceObject source,
            List<long> calculationsIds, decimal sum, string description,
            string externalSource, string transactionCode, decimal comissionPercent, [NotNull] IDbTransaction transaction)
        {
            // Every read and write below uses this transaction. The method neither commits nor
            // rolls back, so an exception thrown later leaves that decision to the caller.
            if (transaction == null)
                throw new ArgumentNullException(nameof(transaction));

            var operations = new List<Operation>();
            Operation operation = null;
            var calculations = new CalculationItemsFactory().GetCalculations(calculationsIds, transaction);
            if (calculations.Count == 0)
                throw new Exception(@"нет начислений для оплаты");

            //коммиссия
            double comissionSum = 0d;
            var comissionPayments = new List<PayTask>();
            // Single-calculation path: the given sum is posted as is.
            if (calculations.Count == 1)
            {
                // A ToPaymentSum of zero or less throws "no payment required".
                if (calculations[0].ToPaymentSum > 0)
                {
                    // A partial payment is allowed but an overpayment is not: with a debt of 1000,
                    // a sum of 600 passes and 1200 throws.
                    if (Convert.ToDecimal(calculations[0].ToPaymentSum) < sum)
                        throw new Exception(@"при оплате одного начисления сумма к оплате должна быть меньше либо равной суммы задолженности по начислению");

                    BaseDogovor dogovor = null;
                    // With no contract, dogovor stays null, and the filial and company come from
                    // the calculation.
                    if (calculations[0].ContractId > 0)
                    {
                        dogovor = new ContractItemsFactory().GetById(calculations[0].ContractId, transaction);
                    }

                    operation = AddPaymentOperation.Execute(userId, userFio,
                        calculations.Select(x => x.Id).ToList(),
                        calculations[0].FilialId, calculations[0].CompanyId,
                        dogovor, client, description, "",
                        source, Convert.ToDouble(sum), DateTime.Now, null, true, -1, null,
                        transaction, out _, false);
                    operations.Add(operation);

                    if (comissionPercent > 0)
                    {
                        // The commission is taken as an absolute value and is added as a payment
                        // only when it is positive.
                        var comissionSumOneOp = Math.Abs(CommonTools.GetFloatPercentSumm(Convert.ToDouble(sum), Convert.ToDouble(comissionPercent)));
                        comissionSum += comissionSumOneOp;
                        if (comissionSumOneOp > 0)
                        {
                            // Filial and company come from the contract when one was loaded,
                            // otherwise from the calculation.
                            comissionPayments.Add(ExternalAddAcquiringCommission.Execute(operation, DateTime.Now, dogovor?.FilialId ?? calculations[0].FilialId, dogovor?.CompanyId ?? calculations[0].CompanyId, dogovor, Convert.ToDouble(comissionSumOneOp), source, externalSource, transactionCode, true, transaction));
                        }
                    }
                }
                else
                    throw new Exception(@"указанное начисление не требует оплаты");
            }
            else
            {
                // This is an exact decimal comparison, so the totals must match to the last digit,
                // not within a rounding tolerance.
                if (calculations.Sum(x => Convert.ToDecimal(x.ToPaymentSum)) != sum)
                    throw new Exception(@"оплачиваемая сумма не соответсвует сумме начислений");

                // A calculation counts as contract-linked if either slave slot is a Contract. When
                // both slots are, the group key below uses the first slot's id.
                var calcsWithContracts = calculations.Where(x => x.FirstSlaveObjectType == BaseObjectTypes.Contract || x.SecondSlaveObjectType == BaseObjectTypes.Contract).ToList();

                //сортируем по договорам
                var calcsGroupByContSlaveObjectId = calcsWithContracts.GroupBy(x =>
                    x.FirstSlaveObjectType == BaseObjectTypes.Contract ? x.FirstSlaveObjectId : x.SecondSlaveObjectId);
                foreach (var calcGroup in calcsGroupByContSlaveObjectId)
                {
                    // A missing contract throws and aborts the whole posting.
                    var dogovor = new ContractItemsFactory().GetById(calcGroup.Key, transaction);
                    if (dogovor == null)
                        throw new Exception(@"указанный договор не найден");

                    // Each group posts its full ToPaymentSum, so every calculation is paid off
                    // completely on this path.
                    var groupedSum = calcGroup.Sum(x => x.ToPaymentSum);

                    operation = AddPaymentOperation.Execute(userId, userFio,
                        calcGroup.Select(x => x.Id).ToList(),
                        dogovor.FilialId, dogovor.CompanyId,
                        dogovor, client, description, "",
                        source, Convert.ToDouble(groupedSum), DateTime.Now, null, true, -1, null,
                        transaction, out _, false);
                    operations.Add(operation);

                    if (comissionPercent > 0)
                    {
                        var comissionSumOneOp = Math.Abs(CommonTools.GetFloatPercentSumm(Convert.ToDouble(groupedSum), Convert.ToDouble(comissionPercent)));
                        comissionSum += comissionSumOneOp;
                        if (comissionSumOneOp > 0)
                        {
                            comissionPayments.Add(ExternalAddAcquiringCommission.Execute(operation, DateTime.Now, dogovor.FilialId, dogovor.CompanyId, dogovor, Convert.ToDouble(comissionSumOneOp), source, externalSource, transactionCode, true, transaction));
                        }
                    }
                }

                //начисления без привязки к договорам
                var calcsWithoutContracts = calculations.Where(x => x.FirstSlaveObjectType != BaseObjectTypes.Contract && x.SecondSlaveObjectType != BaseObjectTypes.Contract).ToList();
                // All calculations without a contract go into one operation, so the default filial
                // and company are required only when such calculations exist.
                if (calcsWithoutContracts.Count > 0)
                {
                    if (defaultFilialId <= 0)
                        throw new Exception(@"не задан филиал по умолчанию для проведения оплаты");

                    if (defaultCompanyId <= 0)
                        throw new Exception(@"не задана компания по умолчанию для проведения оплаты");

                    operation = AddPaymentOperation.Execute(userId, userFio,
                        calcsWithoutContracts.Select(x => x.Id).ToList(),
                        defaultFilialId, defaultCompanyId,
                        null, client, description, "",
                        source, calcsWithoutContracts.Sum(x => x.ToPaymentSum), DateTime.Now, null, true, -1, null,
                        transaction, out _, false);
                    operations.Add(operation);

                    if (comissionPercent > 0)
                    {
                        // Commission for this operation uses the same percent, applied to this
                        // group's total.
                        var comissionSumOneOp = Math.Abs(CommonTools.GetFloatPercentSumm(calcsWithoutContracts.Sum(x => x.ToPaymentSum), Convert.ToDouble(comissionPercent)));
                        comissionSum += comissionSumOneOp;
                        if (comissionSumOneOp > 0)
                        {
                            comissionPayments.Add(ExternalAddAcquiringCommission.Execute(operation, DateTime.Now, defaultFilialId, defaultCompanyId, null,
                                Convert.ToDouble(comissionSumOneOp), source, externalSource, transactionCode, true, transaction));
                        }
                    }
                }
            }

            //корректируем проблемы округления с коммиссией
            if (comissionSum > 0)
            {
                //считаем, что в комиссии ошибка и пересчитываем опять проценты и понимаем на сколько она завышена или занижена
                //последнюю проводку корректируем
                var sumNeedCommission = Math.Abs(CommonTools.GetFloatPercentSumm(Convert.ToDouble(sum),
                    Convert.ToDouble(comissionPercent)));

                // Per-operation commissions can differ from the commission on the full sum. For
                // example, if they add up to 10.01 while the full-sum commission is 10.00, the
                // last commission payment is lowered by 0.01.
                if (sumNeedCommission != comissionSum)
                {
                    // comissionSum can only be positive after at least one positive per-operation
                    // commission has been added, so the list is not empty here.
                    var lastComissionPayment = comissionPayments.Last();
                    lastComissionPayment.SetPaymentSum(lastComissionPayment.SourceTypeId,
                        lastComissionPayment.Sum + (sumNeedCommission - comissionSum), lastComissionPayment.PartnerId,
                        lastComissionPayment.PartnerName, lastComissionPayment.PartnerPercent);

                    // The cast requires the transaction to be a SqlTransaction at this point. A
                    // failed update throws.
                    if (!lastComissionPayment.UpdateTask((SqlTransaction)transaction))
                        throw new Exception("ошибка обновления корреции коммиссии");

                    // The operation that owns the corrected commission payment is recalculated
                    // after the change. First throws if that operation is not among those created
                    // here.
                    operations
                        .First(x => x.Id == lastComissionPayment.PaymentOperationId)
                        .RecalcOperation(transaction);
                }
            }

            // Only the payment operations are returned; the commission payments are not part of
            // the list.
            return operations;
        }
    }
}
