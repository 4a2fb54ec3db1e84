/*
 * Adds a contract prepayment for a client arriving from an external channel, or returns one, and
 * then optionally books an acquiring commission. The contract must exist and belong to the client.
 * A refund may not exceed the contract's current prepayment total, and it is passed to
 * AddPaymentOperation as a single removed-prepayment entry. Everything runs on the caller's
 * mandatory transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Money.Processor
{
    public class ExternalAddContractPrepayment
    {
        public static List<Operation> Execute(long userId, string userFio, long defaultFilialId, long defaultCompanyId, ClientInfo client, SourceObject source, long contractId,
                decimal sum, string description, string externalSource, string transactionCode, decimal comissionPercent, [NotNull] IDbTransaction transaction)
        {
            if (transaction == null) { throw new ArgumentNullException(nameof(transaction)); }

            var result = new List<Operation>();
            Operation operation = null;
            double comissionFullsum = 0;

            var contract = new ContractItemsFactory().GetById(contractId, transaction);
            if (contract == null) { throw new Exception("указанный договор не найден"); }
            if (contract.ClientId != client.ID) { throw new Exception("указанный договор не принадлежит текущему клиенту"); }

            List<InnerSumInfo> removedPrepayments = null;

            // The default description is used only when none is passed. The refund balance
            // check and removedPrepayments apply to every negative sum.
            if (sum > 0)
            {
                description = string.IsNullOrEmpty(description) ? $"Предоплата по договору {contract.BaseObjectName}" : description;
            }
            else if (sum < 0)
            {
                // before is the contract's current prepayment total. For example, with 1000 on the
                // contract, sum -1500 throws while sum -400 proceeds.
                var before = contract.GetMoneyInfo(transaction).ContractPrePaymentsSum;
                if (Math.Abs(Convert.ToDouble(sum)) > before)
                {
                    throw new Exception(
                            $"Операция не может быть выполнена, так как сумма возвращаемой предоплаты ({sum}) больше текущего остатка предпоплаты ({before})");
                }
                description = string.IsNullOrEmpty(description) ? $"Возврат предоплаты по договору {contract.BaseObjectName}" : description;
                // Records the flow against the ContractPrepayment inner source with the signed
                // amount and marks it as the last entry. The example above yields BeforeSum 1000
                // and FlowSum -400.
                removedPrepayments = new List<InnerSumInfo>
                {
                    new InnerSumInfo
                    {
                        BeforeSum = before,
                        FlowSum = Convert.ToDouble(sum),
                        Enabled = true,
                        SourceType = InnerSourceTypes.ContractPrepayment,
                        IsLast = true
                    }
                };
            }

            string retDirect;
            // The payment is booked under the contract's own filial and company. A zero sum
            // reaches this call with removedPrepayments null and the description exactly as
            // passed.
            operation = AddPaymentOperation.Execute(userId, userFio, null, contract.FilialId, contract.CompanyId, contract, client,
                description, "", source, Convert.ToDouble(sum), DateTime.Now, removedPrepayments, true, -1, null, transaction,
                out retDirect, false);

            result.Add(operation);

            #region Добавление сопутствующей комиссии

            if (comissionPercent > 0)
            {
                // The commission is a percentage of the signed sum made positive by Math.Abs, so
                // refunds incur it too, and a result of zero is skipped. It is not added to the
                // returned list, which holds only the payment operation.
                comissionFullsum = Math.Abs(CommonTools.GetFloatPercentSumm(Convert.ToDouble(sum), Convert.ToDouble(comissionPercent)));
                if (comissionFullsum > 0)
                {
                    ExternalAddAcquiringCommission.Execute(operation, DateTime.Now, contract.FilialId, contract.CompanyId,
                        contract,  comissionFullsum, source, externalSource, transactionCode, true, transaction);
                }
            }

            #endregion

            return result;
        }


    }
}
