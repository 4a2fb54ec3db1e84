/*
 * Adds a base-sum balance query and collateral syncing to the contract info class.
 * GetCurrentBaseSumBalance reads loans from the payment graph and other contracts from client
 * calculations up to a cutoff. Update saves the contract in one transaction and, if client, state
 * or branch changed, passes that transaction through UpdateCollaterals to UpdateCollateral for
 * each of the contract's own collaterals.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Money;
using DRADELIN.Base.Observers;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Utils;
using DRADELIN.Common.Contracts;

namespace RennoLio
{
    public partial class Dogovor
    {
		public partial class DogovorInfo : DRADELIN.Base.Dogovors.BaseDogovor
		{
			public decimal GetCurrentBaseSumBalance(DateTime calculateBeforeTime, IDbTransaction transaction, bool backTimeCalculations = false)
			{
				decimal result = 0m;
				
				if (Family == DogovorFamily.Loan)
				{
					result = CurrentPaymentGraph.BaseSummBalance;
				}
				else
				{
                    LombardMoneyInfo lombardMoneyInfo = new LombardMoneyInfo(DRADELIN.Common.IntegrationApi.V100.Dto.Helpers.XLContractModuleHelper.ToModuleDto(this), ClientId, false, transaction);
					
					// MaxValue means no cutoff when no real date is given.
					DateTime endCalculationDate = DateTime.MaxValue;

					if (calculateBeforeTime > DateTime2.MinSystemDate)
					{
						endCalculationDate = calculateBeforeTime;
						// The filters below use strict less-than, so a plain date D becomes D plus
						// one day and all of D is counted.
						if (DateTools.IsOnlyDateValue(endCalculationDate))
						{
							endCalculationDate = endCalculationDate.AddDays(1);
						}
					}
					
					// Outgoing base-sum payments before the cutoff, rounded to two places and
					// negated, are subtracted from the base sum in both branches below.
					var baseSumClientForgiveCalculationsSum = Math.Round(lombardMoneyInfo.ClientCalculations
						.Where(x => x.CategoryId == DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorBaseSummPay
						            && x.Direction == DRADELIN.Base.Money.MoneyDirection.Out
						            && x.AccountingDate < endCalculationDate).Sum(x => x.ToPaymentSum), 2) * -1;
					
					// By default the stored base-sum balance is used; back-time mode rebuilds it
					// from every base-sum calculation before the cutoff. The difference is negated
					// to give the result.
					if (!backTimeCalculations)
					{
						result = -1m*(decimal)(lombardMoneyInfo.BalanceBaseSum - baseSumClientForgiveCalculationsSum);
					}
					else
					{
						var sumBaseSumInBackTime = lombardMoneyInfo.ClientCalculations
							.Where(x => x.CategoryId == DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorBaseSummPay
							            && x.AccountingDate < endCalculationDate)
							.CalculationsSum();
						
						result = -1m * (decimal)(sumBaseSumInBackTime - baseSumClientForgiveCalculationsSum) ;
					}
				}
				
				return result;
			}
			
			public override bool Update(IDbTransaction transaction = null, StringBuilder operationLog = null)
			{
				Exception error;
				// Success is reported only through ok; the captured error is not returned.
				bool ok = ExceptionsEater.TryCallDefault(() =>
				{
					TransactionHelper.InTransaction((tran) =>
					{
						// Throwing here turns a failed base save into a false result, so
						// collaterals are not touched.
						if(!base.Update(tran))
							throw new Exception();
						
						// These flags are checked after base.Update, so this relies on them still
						// being set after the save.
						if (DBItem.Properties[DogovorItemProperties.Client].IsChanged
						    || DBItem.Properties[DogovorFields.STATES].IsChanged
						    || DBItem.Properties[DogovorFields.FILIAL].IsChanged)
						{
							UpdateCollaterals(tran);
						}
					}, transaction);
				}, out error);

				return ok;
            }
			
			public override void UpdateCollateral(DRADELIN.Base.Collaterals.CollateralBase collateral, IDbTransaction transaction)
			{
				if (collateral == null)
					throw new ArgumentNullException("collateral");

				TransactionHelper.InTransaction((t) =>
				{
					// The state goes to the collateral state, while the client and branch go to its
					// client and branch.
					if (DBItem.Properties[DogovorFields.STATES].IsChanged)
					{
						collateral.UpdateCollateralsState(t); 
					}
						
					if (DBItem.Properties[DogovorItemProperties.Client].IsChanged
					    || DBItem.Properties[DogovorFields.FILIAL].IsChanged)
					{
						collateral.UpdateCollateralsClientsAndFilialFromContract(this, t);
					}
				}, transaction);
			}
			
			public override void UpdateCollaterals(IDbTransaction transaction)
			{
				TransactionHelper.InTransaction((t) =>
				{
					// Every collateral is updated inside the same transaction t.
					foreach (var collateral in GetOwnCollaterals(t))
					{
						UpdateCollateral(collateral, t);
					}
				}, transaction);
			}
		}
    }
}
