/*
 * Builds a client's money history as BalanceRow entries from calculations, payments and payment
 * operations, sorted newest first. Each row gets running totals for the client account balance,
 * the contract deposit balance and the amount due. LoadBalance must run first: it fetches
 * everything through the item factories, rebuilds AllRows and fills the totals by walking from the
 * oldest row to the newest. FilteredRows and FilteredToPaymentSum then narrow those rows by Filter
 * without changing AllRows.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;

namespace DRADELIN.Base.Money.ClientBalance
{
	public class DetailedBalanceInfo
	{
		private long _clientId;
		public BalanceInfoFilter Filter { get; set; } = new BalanceInfoFilter();
		public List<BalanceRow> AllRows { get; private set; } = new List<BalanceRow>();
		private DateTime _beginDate = DateTime2.MinSystemDate;
		private DateTime _endDate = DateTime2.MinSystemDate;
		private List<PayTask> _clientAccountPayments;
		private List<PayTask> _clientAllPayments;
		private List<CalculationInfo> _clientAllCalculations;
		/// <summary>
		/// Actual client contracts keyed by contract ID, filled by LoadBalance; ToDictionary throws
		/// if two contracts share an ID.
		/// </summary>
		private Dictionary<long, BaseDogovor> _clientContracts;
		private ClientInfo _client;
		private List<Operation> _operations;
		
		public DetailedBalanceInfo(long clientId)
		{
			_clientId = clientId;
		}

		public Dictionary<long, BaseDogovor> ClientContracts { get => _clientContracts; }

		/// <summary>
		/// Each filter that is set narrows the previous result. With Filter null or no criteria
		/// set, the AllRows list itself is returned.
		/// </summary>
		public List<BalanceRow> FilteredRows {
			get {
				List<BalanceRow> filteredRows = AllRows;

				if (Filter != null) {

					if (Filter.ContractId > 0) {
						filteredRows = filteredRows.Where(x => MoneyHelpers.GetContractIdForMoneyObject(x.MoneyObject) == Filter.ContractId).ToList();
					}

					if (Filter.ObjectTypes != null && Filter.ObjectTypes.Count > 0) {
						filteredRows = filteredRows.Where(x => Filter.ObjectTypes.Contains(MoneyHelpers.GetBaseObjectTypeForMoneyObject(x.MoneyObject))).ToList();
					}

					// A payment-result filter keeps every operation row, keeps calculations whose
					// state matches and drops all payment rows.
					if (Filter.PaymentResult != null) {
						filteredRows = filteredRows.Where(x => {
							if (x.MoneyObject is Operation) 
								return true;
							else if (x.MoneyObject is CalculationInfo) {
								return (x.MoneyObject as CalculationInfo).PaymentResultState == Filter.PaymentResult;
							} else {
								return false;
							}
						}).ToList();
					}

					// A source filter keeps every calculation, keeps operations with the matching
					// source code and drops all payment rows.
					if (Filter.Source != null) {
						filteredRows = filteredRows.Where(x => {
							if (x.MoneyObject is CalculationInfo) return true;
							if (x.MoneyObject is Operation && (x.MoneyObject as Operation).SourceCode == Filter.Source.Code) return true;

							return false;
						}).ToList();
					}
				}

				return filteredRows;
			} 
		}

		public decimal FilteredToPaymentSum {
			get {
				// Adds the ToPaymentSum of each calculation among the filtered rows and rounds the
				// result to two places.
				return Convert.ToDecimal(Math.Round(FilteredRows.Where(x => x.MoneyObject is CalculationInfo).Select(x => x.MoneyObject as CalculationInfo).Sum(x => x.ToPaymentSum), 2));
			}
		}
		
		public void LoadBalance()
		{
			_client = new ClientItemsFactory().GetById(_clientId);
			// An unknown client id stops loading with an exception before any state is reset.
			if (_client == null) {
				throw new Exception("ошибка инициализации клиента");
			}

			// Reset on each call, so LoadBalance can be repeated to reload.
			AllRows = new List<BalanceRow>();
			_clientAccountPayments = new List<PayTask>();
			_beginDate = DateTime2.MinSystemDate;
			_endDate = DateTime2.MinSystemDate;

			// контракты для поиска счетов по запросу по счету клиента
			_clientContracts = _client.GetActualClientContracts().ToDictionary(x=>x.ID);

			// операции по клиенту
			_operations = new OperationItemsFactory().GetOperationsForClient(_client.ID).Where(x => x.IsPaymentOperation).ToList();

			// _beginDate was just reset to MinSystemDate, so here it always takes the client's
			// creation date.
			if (_beginDate == DateTime2.MinSystemDate)
				_beginDate = _client.DBItem.CreationDate;
			_endDate = DateTime.Now;
			_clientAllPayments = new PaymentItemsFactory().GetPaymentsForClient(_client.ID);
			_clientAllCalculations = new CalculationItemsFactory().GetCalculationsForClient(_client.ID, null, null, DateTime2.MinSystemDate, DateTime2.MinSystemDate, false);
			_clientAccountPayments = _clientAllPayments.Where(x => x.CategoryId == PaymentCategories.Config.PaysCategoryClientsDeposit).ToList();
			// Non-account payments tied to an operation (PaymentOperationId above zero) get no row
			// of their own; an operation row lists the payments carrying its id as linked objects.
			var allNotAccountPayments = _clientAllPayments.Where(x => x.CategoryId != PaymentCategories.Config.PaysCategoryClientsDeposit && x.PaymentOperationId <= 0).ToList();

			// Client-account payments whose operation is not among the loaded payment operations
			// get their own rows, so they still count toward the account balance.
			var detachedAccountPayments = _clientAccountPayments.Where(x => _operations.Count(y => y.Id == x.PaymentOperationId) == 0).ToList();


			//формирование основной таблицы данных
			foreach (var calc in _clientAllCalculations) {
				// Balances start at zero and are filled in by the loop below.
				AllRows.Add(new BalanceRow { MoneyObject = calc, ClientAccountBalance = 0, SortedDate = calc.AccountingDate });
			}

			foreach (var notAccountPayment in allNotAccountPayments) {
				AllRows.Add(new BalanceRow { MoneyObject = notAccountPayment, ClientAccountBalance = 0, SortedDate = notAccountPayment.AccountingDate });
			}

			foreach (var detachedPayment in detachedAccountPayments) {
				AllRows.Add(new BalanceRow { MoneyObject = detachedPayment, ClientAccountBalance = 0, SortedDate = detachedPayment.AccountingDate });
			}

			foreach (var paymentOperation in _operations) {
				AllRows.Add(new BalanceRow { MoneyObject = paymentOperation, ClientAccountBalance = 0, SortedDate = paymentOperation.AccountingDate });
			}

			// Sorts newest first. The sort is stable, so rows with equal dates keep insertion
			// order: calculations, other payments, detached payments, then operations.
			AllRows = AllRows.OrderByDescending(x => x.SortedDate).ToList();

			decimal tmpBalance = 0;
			decimal tmpDepositBalance = 0;
			decimal tmpPaymentToSum = 0;
			// Walks from the oldest row to the newest, so each row's totals include itself and
			// every older row. Deposit-category payments of +500 and then -200 leave 500 on the
			// older row and 300 on the newer one.
			for (int j = AllRows.Count - 1; j >= 0; j--) {
				if (AllRows[j].MoneyObject is PayTask) {
					var payRaw = AllRows[j].MoneyObject as PayTask;

					if (payRaw.CategoryId == PaymentCategories.Config.PaysCategoryClientsDeposit) {
						tmpBalance += Convert.ToDecimal(AllRows[j].MoneyObject.DirectionSum);
					}
				} else if (AllRows[j].MoneyObject is Operation) {
					var operation = AllRows[j].MoneyObject as Operation;

					if (operation.IsPaymentOperation) {
						AllRows[j].LinkedObjects = _clientAllPayments.Where(x => x.PaymentOperationId == operation.Id).Select(x => x as IMoney).ToList();

						// Linked payments outside the balance-flow category and both deposit
						// categories reduce the amount due by their signed DirectionSum.
						var virtualPaysTotalSum = Convert.ToDecimal(AllRows[j].LinkedObjects.Select(x => x as PayTask).Where(x => x.CategoryId != PaysStandartCategories.ClientBalanceFlow && x.CategoryId != PaymentCategories.Config.PaysCategoryClientsDeposit && x.CategoryId != PaysStandartCategories.DogovorDeposit).Sum(x => x.DirectionSum));
						tmpPaymentToSum -= virtualPaysTotalSum;

						// Incoming contract deposits raise the deposit balance; the outgoing ones
						// further below lower it.
						var depositsTotalSum = Convert.ToDecimal(AllRows[j].LinkedObjects.Select(x => x as PayTask).Where(x => x.CategoryId == PaysStandartCategories.DogovorDeposit && x.Direction == MoneyDirection.In).Sum(x => x.Sum));
						tmpDepositBalance += depositsTotalSum;

						// Subtracts each incoming deposit payment that has a calculation from the
						// amount due by its own sum.
						foreach (var depPay in AllRows[j].LinkedObjects.Select(x => x as PayTask).Where(x => x.CategoryId == PaysStandartCategories.DogovorDeposit && x.Direction == MoneyDirection.In)) {
							if (depPay.CalculationId > 0) {
								tmpPaymentToSum -= Convert.ToDecimal(depPay.Sum);
							}
						}

						var depositWriteSum = Convert.ToDecimal(AllRows[j].LinkedObjects.Select(x => x as PayTask).Where(x => x.CategoryId == PaysStandartCategories.DogovorDeposit && x.Direction == MoneyDirection.Out).Sum(x => x.Sum));
						tmpDepositBalance -= depositWriteSum;

						// Client-account payments grouped under the operation move the account
						// balance by their signed sums.
						tmpBalance += Convert.ToDecimal(AllRows[j].LinkedObjects.Select(x => x as PayTask).Where(x => x.CategoryId == PaymentCategories.Config.PaysCategoryClientsDeposit).Sum(x => x.DirectionSum));

						// Balance-flow payments change the amount due according to their sign. For
						// payments with no CalculationId, the calculation created by this same
						// operation also takes part.
						foreach (var flObjPay in AllRows[j].LinkedObjects.Select(x => x as PayTask).Where(x => x.CategoryId == PaysStandartCategories.ClientBalanceFlow).ToList()) {
							if (flObjPay.DirectionSum < 0) {
								if (flObjPay.CalculationId <= 0) {
									// Takes the first calculation whose CalculationOperationId is
									// this operation's id; null when there is none.
									var flObjCalculation = _clientAllCalculations.Where(x => x.CalculationOperationId == operation.Id).FirstOrDefault();

									if (flObjCalculation != null) {
										var payValue = Convert.ToDecimal(flObjPay.DirectionSum);
										var calcValue = Convert.ToDecimal(flObjCalculation.DirectionSum);

										// For a negative pay, pay plus its absolute value is zero,
										// so this adds the calculation's DirectionSum. A pay of
										// -300 with a calculation of 200 raises the amount due by
										// 200.
										tmpPaymentToSum -= payValue + (Math.Abs(payValue) - calcValue); ;
									} else {
										// Without a matching calculation, the negative sum is
										// added, which lowers the amount due.
										tmpPaymentToSum += Convert.ToDecimal(flObjPay.DirectionSum);
									}
								} else {
									tmpPaymentToSum += Convert.ToDecimal(flObjPay.DirectionSum);
								}
							} else {
								if (flObjPay.CalculationId <= 0) {
									var flObjCalculation = _clientAllCalculations.Where(x => x.CalculationOperationId == operation.Id).FirstOrDefault();

									if (flObjCalculation != null) {
										var payValue = Convert.ToDecimal(flObjPay.DirectionSum);
										var calcValue = Convert.ToDecimal(flObjCalculation.DirectionSum);

										// Adds twice the pay plus the calculation's DirectionSum;
										// a pay of 100 with a calculation of 50 adds 250.
										tmpPaymentToSum += payValue + (Math.Abs(payValue) + calcValue); ;
									} else {
										tmpPaymentToSum -= Convert.ToDecimal(flObjPay.DirectionSum);
									}
								} else {
									tmpPaymentToSum -= Convert.ToDecimal(flObjPay.DirectionSum);
								}

							}
						}
					}
				} else if (AllRows[j].MoneyObject is CalculationInfo) {
					var calculation = AllRows[j].MoneyObject as CalculationInfo;

					// Calculation rows link payments by CalculationId; those links do not change
					// the totals here.
					AllRows[j].LinkedObjects = _clientAllPayments.Where(x => x.CalculationId == calculation.Id).Select(x => x as IMoney).ToList();

					// Calculations marked NotNeedPay or in the balance-flow category leave the
					// amount due unchanged.
					if (calculation.PaymentResultState != PaymentResultStates.NotNeedPay && calculation.CategoryId != PaysStandartCategories.ClientBalanceFlow) {
						tmpPaymentToSum += Convert.ToDecimal(calculation.DirectionSum);
					}
				}

				// Every row, whatever its type, records the totals after its own effect is
				// applied.
				AllRows[j].ClientAccountBalance = tmpBalance;
				AllRows[j].DepositBalance = tmpDepositBalance;
				AllRows[j].ToPaymentSum = tmpPaymentToSum;
			}
		}
	}
}
