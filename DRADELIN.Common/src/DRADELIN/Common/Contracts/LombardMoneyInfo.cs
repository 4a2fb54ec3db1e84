/*
 * Extends ContractMoneyInfo with lists and totals that split a contract's payments by category.
 * The expense lists filter AllPayments, and the paid totals filter
 * ClientPaymentsWithotAccountPayments, both taken from the base class. Each property filters again
 * on every read, so its result always follows what the base lists hold. PaydBaseSum counts only
 * incoming base-sum payments, rounded to 2 places, whereas BalanceBaseSum applies PaymentsSum to
 * base-sum payments in both directions. PaydTotalSum adds that rounded incoming base sum to
 * PaymentsSum over every other category.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Common.IntegrationApi.V100.Dto;

using DRADELIN.Base.Contracts;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Money;
using DRADELIN.Base.Payments;
using DRADELIN.Base.PaymentCategories;
using Config = DRADELIN.Base.PaymentCategories.Config;

namespace DRADELIN.Common.Contracts
{
	public class LombardMoneyInfo : ContractMoneyInfo
	{
        /// <summary>
        /// Every argument is passed to the base constructor unchanged, and the payment lists used
        /// here are loaded by the base class.
        /// </summary>
        public LombardMoneyInfo(XLContractModuleDto contract, long clientId, bool withotParentContracts, IDbTransaction tran, bool loadPaymentsAndCalculationsWithFastMethod = false) : base(contract, clientId, withotParentContracts, tran, loadPaymentsAndCalculationsWithFastMethod)
        {

        }

        /// <summary>
        /// Авто отпущен по расходным ордерам
        /// </summary>
        public List<PayTask> AutoExpenses => AllPayments.Where(x => x.CategoryId == Config.PaysCategoryCarPay).ToList();

        /// <summary>
        /// Другие расходы
        /// </summary>
        public List<PayTask> OtherExpenses => AllPayments.Where(x => x.CategoryId != Config.PaysCategoryCarPay && x.CategoryId != Config.PaysCategoryClientsDebtCancellation && x.ProfitType == ProfitTypes.Expense).ToList();

        /// <summary>
        /// Сумма тех. задолженности клиента на задолженность по займу
        /// </summary>
        public double BalanceBaseSum => ClientPaymentsWithotAccountPayments.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();
        /// <summary>
        /// Фактически оплачено задолженности по займу
        /// </summary>
        public double PaydBaseSum => Math.Round(ClientPaymentsWithotAccountPayments.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay && x.Direction == MoneyDirection.In).Sum(x => x.Sum), 2);
        /// <summary>
        /// Фактические процентов по займу
        /// </summary>
        public double PaydPercentSum => ClientPaymentsWithotAccountPayments.Where(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay).PaymentsSum();
        /// <summary>
        /// Фактический оплачено неустоек
        /// </summary>
        public double PaydPenySum => ClientPaymentsWithotAccountPayments.Where(x => x.CategoryId == PaysStandartCategories.DogovorPeny).PaymentsSum();
        /// <summary>
        /// Фактически оплачено штрафов
        /// </summary>
        public double PaydFineSum => ClientPaymentsWithotAccountPayments.Where(x => x.CategoryId == PaysStandartCategories.DogovorBill).PaymentsSum();
        /// <summary>
        /// Фактически оплачено за доп услуги
        /// </summary>
        public double PaydAddServicesSum => ClientPaymentsWithotAccountPayments.Where(x => x.CategoryId == Config.PaysCategoryAddServices).PaymentsSum();
        /// <summary>
        /// Расчётная сумма скидки
        /// </summary>
        public double PaydDiscountSum => ClientPaymentsWithotAccountPayments.Where(x => x.CategoryId == PaysStandartCategories.ClientDiscount).PaymentsSum();
        /// <summary>
        /// Фактически всего оплачено (Без тех задолженности)
        /// </summary>
        public double PaydTotalSum => ClientPaymentsWithotAccountPayments.Where(x => x.CategoryId != PaysStandartCategories.DogovorBaseSummPay).PaymentsSum() + Math.Round(ClientPaymentsWithotAccountPayments.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay && x.Direction == MoneyDirection.In).Sum(x => x.Sum), 2);
        #region WorkStatistics

        public override List<PayTask> ServicesPayments
        {
            get
            {
                // Deposits, client deposits and prepayments are dropped first, before the base-sum
                // handling below.
                var retVal = ClientPayments.Where(x => x.CategoryId != PaysStandartCategories.ContractPrepayment
                    && x.CategoryId != PaysStandartCategories.DogovorDeposit
                    && x.CategoryId != Config.PaysCategoryClientsDeposit).ToList();
                // The cast throws if Contract is not an XLContractModuleDto. With no payment
                // graph, all base-sum payments are removed; with a graph, only outgoing ones are
                // removed. Example: an incoming 1000 and an outgoing 5000 base-sum payment leave
                // nothing in the first case and the incoming 1000 in the second.
                if (((XLContractModuleDto)Contract).IsPaymentGraphNull)
                {
                    retVal = retVal.Where(x => x.CategoryId != PaysStandartCategories.DogovorBaseSummPay).ToList();
                }
                else
                {
                    if (retVal != null && retVal.Count > 0)
                    {
                        // ToList makes a copy of the matches, so removing items from retVal does
                        // not change the sequence that foreach is walking through; without the
                        // copy, the loop would throw.
                        foreach (var item in retVal.Where(x => x.Direction == MoneyDirection.Out && x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).ToList())
                        {
                            retVal.Remove(item);
                        }
                    }
                }
                return retVal;
            }
        }

        #endregion

    }

}
