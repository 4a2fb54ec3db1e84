/*
 * Moves a contract to the realisation or default state in one transaction and books the write-off
 * of its base sum. Depending on the MoveToSalonType setting, realisation either closes the
 * original and saves a priced copy as a new realisation contract ("0"), or changes the original in
 * place ("1"). After the state change it records one operation that carries the previous payment
 * graph. It then adds two equal, opposite payments tied to that operation and recalculates the
 * operation and the contract balance. ReturnToLoan reverses this by cancelling that operation.
 */
using System;
using System.Data;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using static RennoLio.Dogovor;
using DRADELIN.Base;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Helpers;
using DRADELIN.Base.Money;
using DRADELIN.Base.Observers;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Common.Contracts.Processor
{
	public class MoveToRealisation
	{
		/// <summary>
		/// Everything runs inside TransactionHelper.InTransaction with the optional caller
		/// transaction. The returned value is the original contract, not the copy created in mode
		/// "0".
		/// </summary>
		public static BaseDogovor Execute(long userId, string userName, long contractId, DateTime realisationDate, DogovorState newContractState, IDbTransaction transaction = null)
		{
			DogovorInfo contract = null;
			TransactionHelper.InTransaction(delegate(IDbTransaction t)
			{
				if (newContractState != DogovorState.Realisation && newContractState != DogovorState.Defolt)
				{
					throw new Exception("недопустимое значение нового статуса договора при переводе договора в дефолтное состояние. Допускаются только значения 'реализация' и 'дефолт'.");
				}
				BaseDogovor baseDogovor = new ContractItemsFactory().GetById(contractId, t);
				if (baseDogovor == null)
				{
					throw new Exception("ошибка выборки контракта");
				}
				contract = (DogovorInfo)baseDogovor;
				// The state before any change is kept and later stored as an int on the operation.
				DogovorState state = contract.State;
				// Money figures include parent contracts and are computed before the contract is
				// modified.
				LombardMoneyInfo lombardMoneyInfo = new LombardMoneyInfo(XLContractModuleHelper.ToModuleDto(contract), contract.ClientId, withotParentContracts: false, t);
				// A non-null item marks that a realisation copy was created; it later decides the
				// operation's second contract id.
				Item item = null;
				switch (RennoLio.Config.MoveToSalonType)
				{
				case "0":
					if (newContractState == DogovorState.Realisation)
					{
						long endPaymentsSum = Convert.ToInt64(Math.Round(contract.EndPaymentsSumm, 0));
						long contractSum = contract.ContractSum;
						long paidAutoExpenses = Convert.ToInt64(lombardMoneyInfo.AutoExpenses.PaymentsSum());
						long salePrice = contractSum;
						double value = RennoLio.Config.MoveSalonMoneyFixValue.GetDouble();
						// The original is closed and saved before Copy, so the copy starts from
						// these values and its own fields are overwritten below.
						contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false;
						contract.DBItem.Properties[78L].ObjectValue = realisationDate.Date;
						contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.Closed;
						contract.DBItem.Properties[132L].ObjectValue = true;
						if (!contract.Update(t))
						{
							throw new Exception("ошибка сохранения оригинального договора");
						}
						item = contract.DBItem.Copy(contract.DBItem.GroupId, t);
						// The sale price starts at ContractSum and gets a markup by
						// MoveSalonMoneySummType. "0" multiplies the rounded EndPaymentsSumm by
						// the fix value, with a non-positive value becoming 1; "2" adds the value
						// itself; "3" adds a rounded percent of ContractSum; any other type adds
						// nothing. For example, ContractSum 10000, EndPaymentsSumm 1500 and value
						// 0 under type "0" give 10000 + 1 * 1500 = 11500.
						switch (RennoLio.Config.MoveSalonMoneySummType)
						{
						case "0":
							if (value <= 0.0)
							{
								value = 1.0;
							}
							salePrice += Convert.ToInt64(value * endPaymentsSum);
							break;
						case "2":
							if (value > double.MinValue)
							{
								salePrice += Convert.ToInt64(value);
							}
							break;
						case "3":
							if (value > double.MinValue)
							{
								salePrice += CommonTools.GetPercentSumWithRound(contractSum, value);
							}
							break;
						}
						// Already paid auto expenses are added when MoveSalonPlusMoneyPays is "1";
						// for example, 11500 plus 300 gives 11800.
						if (RennoLio.Config.MoveSalonPlusMoneyPays == "1")
						{
							salePrice += paidAutoExpenses;
						}
						item.Properties[72L].ObjectValue = salePrice;
						item.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.Realisation;
						// The copy keeps the original's number and stores the original's id under
						// linkedDogIdForClosed, which ReturnToLoan follows back.
						item.Properties[DogovorFields.INDEX].ObjectValue = contract.Number;
						item.AliasProperties["linkedDogIdForClosed"].ObjectValue = contract.DBItem.ID;
						item.Properties[76L].ObjectValue = ClientSession.Instance.CurrentUserId;
						item.Properties[84L].ObjectValue = "";
						item.Properties[132L].ObjectValue = true;
						item.AliasProperties["MoveToRealisationDateSt"].ObjectValue = realisationDate.Date;
						// Both a null instance from the configured factory and a false Update end
						// in the exception.
						if (DRADELIN.Base.Dogovors.Config.ContractFactory.CreateContractInstance(item)?.Update(t) != true)
						{
							throw new SimpleErrorMessageException("ошибка сохранения нового договора");
						}
					}
					else
					{
						if (newContractState != DogovorState.Defolt)
						{
							throw new Exception("недопустимый статус договора для проведения дефолта при опции создания нового договора");
						}
						contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false;
						contract.DBItem.Properties[78L].ObjectValue = realisationDate.Date;
						contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = newContractState;
						// For default in this mode, the realisation date is reset to the minimum
						// system date.
						contract.MoveToRealisationDateSt = OBBELOR.Libs.DateTime2.MinSystemDate;
						contract.DBItem.Properties[132L].ObjectValue = false;
						if (!contract.Update(t))
						{
							throw new Exception("ошибка изменения статуса договора");
						}
					}
					break;
				case "1":
					// Mode "1" changes the original in place. Only realisation also sets
					// MoveToRealisationDateSt and the flag; default leaves them as they were.
					contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false;
					contract.DBItem.Properties[78L].ObjectValue = realisationDate.Date;
					contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = newContractState;
					if (newContractState == DogovorState.Realisation)
					{
						contract.MoveToRealisationDateSt = realisationDate.Date;
						contract.DBItem.Properties[132L].ObjectValue = true;
					}
					if (!contract.Update(t))
					{
						throw new Exception("ошибка изменения статуса договора");
					}
					break;
				// Any MoveToSalonType other than "0" or "1" aborts the move.
				default:
					throw new Exception("неизвестный способ перевода в реализацию");
				}
				// The payment graph JSON is captured before the write-off payments are added and
				// is stored as PrevData; a missing graph becomes an empty string.
				string prevGraphJson = contract.CurrentPaymentGraph?.Json ?? "";
				// The write-off sum is the remaining base balance for Loan and the total of client
				// base-sum payments for ValutniyDepozit. Other families keep 0, yet the payments
				// below are still added.
				double writeOffSum = 0.0;
				switch (contract.Family)
				{
				case DogovorFamily.Loan:
					Math.Round(lombardMoneyInfo.ClientCalculations.Where((CalculationInfo x) => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay && x.Direction == MoneyDirection.Out).Sum((CalculationInfo x) => x.ToPaymentSum), 2);
					writeOffSum = lombardMoneyInfo.BalanceBaseSum;
					break;
				case DogovorFamily.ValutniyDepozit:
					writeOffSum = lombardMoneyInfo.AllPayments.Where((PayTask x) => x.PaymentClientId > 0L && x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();
					break;
				}
				string operationComment = "";
				OperationTypes operationTypes = OperationTypes.None;
				string writeOffComment = "";
				long writeOffCategoryId = 0L;
				// Each allowed state selects the operation type, both comment prefixes and the
				// category of the outgoing payment.
				switch (newContractState)
				{
				case DogovorState.Realisation:
					operationTypes = OperationTypes.MoveToRealisation;
					operationComment = "Перевод в реализацию договора ";
					writeOffComment = "Списание кредитного тела по договору ";
					writeOffCategoryId = DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientsDebtCancellation;
					break;
				case DogovorState.Defolt:
					operationTypes = OperationTypes.Defolt;
					operationComment = "Дефолт договора ";
					writeOffComment = "Дефолт по договору ";
					writeOffCategoryId = DRADELIN.Base.PaymentCategories.Config.PaysCategoryDefolt;
					break;
				}
				if (operationTypes == OperationTypes.None)
				{
					throw new Exception("не удалось определить тип результирующей операции");
				}
				// The big-data record is saved first so its Id exists when the operation
				// references it.
				OperationBigDataFactory operationBigDataFactory = new OperationBigDataFactory();
				OperationBigDataItem operationBigDataItem = new OperationBigDataItem();
				operationBigDataItem.PrevData = prevGraphJson;
				operationBigDataFactory.Add(operationBigDataItem, t);
				// The second contract id is the copy's id when a copy was created, otherwise the
				// original's ItemID.
				Operation operation = new OperationItemsFactory().AddOperation(userId, userName, realisationDate, MoneyDirection.Undefined, SourcesManager.InnerSource, operationTypes, contract.FilialId, DRADELIN.Base.Filials.Config.FilialsBuffer[contract.FilialId].Title, contract.CompanyId, userId, contract.ItemID, (item != null) ? item.ID : contract.ItemID, contract.StringNumber, contract.FamilyCode, contract.ContractTypeName, null, 0.0, operationComment + contract.StringNumber, "", (int)state, "", "", operationBigDataItem.Id, isContinueOperation: false, null, mustBeExported: false, "", t);
				// Two payments of the same absolute sum are dated noon of the realisation day and
				// tied to the operation. One is incoming in the base-sum category; the other is
				// outgoing in the debt-cancellation or default category. Math.Abs keeps both
				// positive whatever the sign of the balance.
				new PaymentItemsFactory().AddPayment(MoneyDirection.In, "", contract, null, null, realisationDate.Date.AddHours(12.0), contract?.GetUserTypes(t), PaysStandartCategories.DogovorBaseSummPay, "", userId, userName, "Списание кредитного тела по договору " + contract.StringNumber, Math.Abs(writeOffSum), 0L, "", SourcesManager.InnerSource, contract.FilialId, contract.CompanyId, saveOperationExchange: false, null, cashOnline: false, (operation.Id), 0L, t);
				new PaymentItemsFactory().AddPayment(MoneyDirection.Out, "", contract, null, null, realisationDate.Date.AddHours(12.0), contract?.GetUserTypes(t), writeOffCategoryId, "", userId, userName, writeOffComment + contract.StringNumber, Math.Abs(writeOffSum), 0L, "", SourcesManager.InnerSource, contract.FilialId, contract.CompanyId, saveOperationExchange: false, null, cashOnline: false, (operation.Id), 0L, t);
				// The payment-operation flag is set before recalculation, and the contract balance
				// is recalculated last, after both payments exist.
				operation.СonsiderAsPaymentOperation = true;
				operation.RecalcOperation(t);
				contract.RecalcCurrentBalance(t);
			}, transaction);
			return contract;
		}
	}
}
