/*
 * Moves money between two sources that may belong to different filials and companies, with either
 * the source side, the target side or both present. It validates the input, resolves filial titles
 * from FilialsBuffer and may apply a configured MoneyMoveOperationRule that can block the move or
 * split the sum into side amounts and commissions. It then creates one or two operations, chosen
 * by which sides are present and whether each uses deferred payment. Next, for each side it writes
 * either payments (direct) or calculations (deferred), plus a commission item when the rule
 * produced one. Finally every distinct operation is recalculated and its payments are passed once
 * each to StrategyHelper for custom parameters and document creation, all in the caller's
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Operations;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Money.Processor {
  /// <summary>
  /// Only the static Execute does work; the public constructor is empty.
  /// </summary>
  public class MoneyMove {

    public MoneyMove() {
    }

    /// <summary>
    /// Every factory and strategy call below receives the same transaction. An exception thrown
    /// part-way therefore leaves the earlier inserts pending in that transaction, for the caller to
    /// commit or roll back.
    /// </summary>
    public static List<Operation> Execute(long userId, string userName, MoneyMoveInfo moneyMoveInfo, System.Data.IDbTransaction transaction) {
      var operations = new List<Operation>();
      Operation operationFrom = null;
      Operation operationTo = null;

      if (!moneyMoveInfo.IsValid) {
        throw new Exception("ошибка входных параметров");
      }

      // The sign of Sum is dropped, since the direction comes from the From and To sides. Without
      // a rule both sides use the same amount and there are no commissions, e.g. Sum -500 gives
      // 500 out and 500 in.
      double sumFrom = Math.Abs(moneyMoveInfo.Sum);
      double sumFromToCashPoint = sumFrom;
      double comissionSumForPaymentFrom = 0;
      double sumTo = sumFrom;
      double comissionSumForPaymentTo = 0;
      string comissionPaymentDescription = "";

      var filialIdFrom = moneyMoveInfo.FromFilialId;
      string filialTitleFrom = "";
      // A filial id of zero or less leaves the title empty. A positive id missing from
      // FilialsBuffer aborts before any operation is created.
      if (moneyMoveInfo.FromFilialId > 0) {
        if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(moneyMoveInfo.FromFilialId)) {
          filialTitleFrom = DRADELIN.Base.Filials.Config.FilialsBuffer[moneyMoveInfo.FromFilialId].Title;
        } else {
          throw new Exception(String.Format("филиал с кодом {0} не найден", moneyMoveInfo.FromFilialId));
        }
      }
      var companyIdFrom = moneyMoveInfo.FromCompanyId;

      var filialIdTo = moneyMoveInfo.ToFilialId;
      string filialTitleTo = "";
      if (moneyMoveInfo.ToFilialId > 0) {
        if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(moneyMoveInfo.ToFilialId)) {
          filialTitleTo = DRADELIN.Base.Filials.Config.FilialsBuffer[moneyMoveInfo.ToFilialId].Title;
        } else {
          throw new Exception(String.Format("филиал с кодом {0} не найден", moneyMoveInfo.ToFilialId));
        }
      }
      var companyIdTo = moneyMoveInfo.ToCompanyId;

      string description = moneyMoveInfo.Description;
      var accountingDate = moneyMoveInfo.AccountingDate;

      MoneyMoveOperationRule operationRule = null;
      // A rule is looked up only when both sources are set. The first valid rule matching both
      // source codes wins, so the order of Config.MoneyMoveOperationRules matters.
      if (moneyMoveInfo.FromSource != null && moneyMoveInfo.ToSource != null) {
        operationRule = Config.MoneyMoveOperationRules.FirstOrDefault(x => x.SourceCodeFrom == moneyMoveInfo.FromSource.Code && x.SourceCodeTo == moneyMoveInfo.ToSource.Code && x.IsValid);
        if (operationRule != null) {
          // A blocking rule stops the move before anything is written, and its Title is included
          // in the message.
          if (operationRule.BlockOperation) throw new Exception("операция перемещения между источниками запрещена на уровне конфигурации: " + operationRule.Title);
          // The out parameters overwrite all four defaults. sumFromToCashPoint feeds the From
          // payment or calculation and sumTo feeds the To one. The operations below still carry
          // the unadjusted sumFrom.
          operationRule.CalculateRuleSum(sumFrom,
                                         out sumFromToCashPoint,
                                         out comissionSumForPaymentFrom,
                                         out sumTo,
                                         out comissionSumForPaymentTo);
          comissionPaymentDescription = operationRule.ComissionPaymentDescription;
        }
      }

      // направления перемещения

      if (moneyMoveInfo.FromContains || moneyMoveInfo.ToContains) {
        // Each combination of deferred flags selects the operation type and direction, and a
        // deferred side gets a CashPointCalculation operation with no source.
        if (moneyMoveInfo.FromContains && moneyMoveInfo.ToContains) { // перемещение д.с. между источниками

          // With both sides deferred, each side gets its own operation, flagged by that side's
          // UseCashPoint setting.
          if (moneyMoveInfo.FromUseDeferPay && moneyMoveInfo.ToUseDeferPay) { // отложенные платежи
            operationFrom = new OperationItemsFactory().AddOperation(userId, userName, accountingDate,
                                                        MoneyDirection.Out, null, OperationTypes.CashPointCalculation,
                                                        filialIdFrom, filialTitleFrom, companyIdFrom,
                                                        -1, -1, -1, "", "", "",
                                                        null, sumFrom, description, "", 0, "", "", -1, false,
                                                        null, moneyMoveInfo.FromUseCashPoint, "", transaction);
            operationTo = new OperationItemsFactory().AddOperation(userId, userName, accountingDate,
                                                        MoneyDirection.In, null, OperationTypes.CashPointCalculation,
                                                        filialIdTo, filialTitleTo, companyIdTo,
                                                        -1, -1, -1, "", "", "",
                                                        null, sumFrom, description, "", 0, "", "", -1, false,
                                                        null, moneyMoveInfo.ToUseCashPoint, "", transaction);
          } else if (!moneyMoveInfo.FromUseDeferPay && moneyMoveInfo.ToUseDeferPay) {
            operationFrom = new OperationItemsFactory().AddOperation(userId, userName, accountingDate,
                                                        MoneyDirection.Out, moneyMoveInfo.FromSource, OperationTypes.MoneyMove,
                                                        filialIdFrom, filialTitleFrom, companyIdFrom,
                                                        -1, -1, -1, "", "", "",
                                                        null, sumFrom, description, "", 0, "", "", -1, false,
                                                        null, false, "", transaction);
            operationTo = new OperationItemsFactory().AddOperation(userId, userName, accountingDate,
                                                        MoneyDirection.In, null, OperationTypes.CashPointCalculation,
                                                        filialIdTo, filialTitleTo, companyIdTo,
                                                        -1, -1, -1, "", "", "",
                                                        null, sumFrom, description, "", 0, "", "", -1, false,
                                                        null, moneyMoveInfo.ToUseCashPoint, "", transaction);
          } else if (!moneyMoveInfo.FromUseDeferPay && !moneyMoveInfo.ToUseDeferPay) {
            operationFrom = new OperationItemsFactory().AddOperation(userId, userName, accountingDate,
                                                        MoneyDirection.Internal, SourcesManager.InnerSource, OperationTypes.MoneyMove,
                                                        filialIdFrom, filialTitleFrom, companyIdFrom,
                                                        -1, -1, -1, "", "", "",
                                                        null, sumFrom, description, "", 0, "", "", -1, false,
                                                        null, false, "", transaction);
            operationTo = operationFrom;
          } else {
            throw new Exception("несогласованность отложенных перемещений");
          }
        } else if (moneyMoveInfo.FromContains) {  // только списание
          // Only the source side is present, so operationTo stays null and no To items are
          // written.
          if (moneyMoveInfo.FromUseDeferPay) {
            operationFrom = new OperationItemsFactory().AddOperation(userId, userName, accountingDate,
                                                        MoneyDirection.Out, null, OperationTypes.CashPointCalculation,
                                                        filialIdFrom, filialTitleFrom, companyIdFrom,
                                                        -1, -1, -1, "", "", "",
                                                        null, sumFrom, description, "", 0, "", "", -1, false,
                                                        null, moneyMoveInfo.FromUseCashPoint, "", transaction);
          } else {
            operationFrom = new OperationItemsFactory().AddOperation(userId, userName, accountingDate,
                                                        MoneyDirection.Out, moneyMoveInfo.FromSource, OperationTypes.MoneyMove,
                                                        filialIdFrom, filialTitleFrom, companyIdFrom,
                                                        -1, -1, -1, "", "", "",
                                                        null, sumFrom, description, "", 0, "", "", -1, false,
                                                        null, false, "", transaction);
          }
        } else if (moneyMoveInfo.ToContains) { // только оприходование
          // Only the target side is present, so operationFrom stays null.
          if (moneyMoveInfo.ToUseDeferPay) {
            operationTo = new OperationItemsFactory().AddOperation(userId, userName, accountingDate,
                                                        MoneyDirection.In, null, OperationTypes.CashPointCalculation,
                                                        filialIdTo, filialTitleTo, companyIdTo,
                                                        -1, -1, -1, "", "", "",
                                                        null, sumFrom, description, "", 0, "", "", -1, false,
                                                        null, moneyMoveInfo.ToUseCashPoint, "", transaction);
          } else {
            operationTo = new OperationItemsFactory().AddOperation(userId, userName, accountingDate,
                                                        MoneyDirection.In, moneyMoveInfo.ToSource, OperationTypes.MoneyMove,
                                                        filialIdTo, filialTitleTo, companyIdTo,
                                                        -1, -1, -1, "", "", "",
                                                        null, sumFrom, description, "", 0, "", "", -1, false,
                                                        null, false, "", transaction);
          }
        }
      } else {
        // Neither side was chosen, so nothing has been written yet.
        throw new Exception("необходимо выбрать хотябы одно направление перемещения средств");
      }

      // The second phase writes money items for the source side and attaches them to
      // operationFrom.
      if (moneyMoveInfo.FromContains) {
        if (!moneyMoveInfo.FromUseDeferPay) {
          OperationsExchangeItem cashPointOperationsExchangeItemFrom = null;
          // A cash point exchange item is fetched only for sources used in cash operations while
          // cash points are enabled. Otherwise null is passed to both the base and the commission
          // payment.
          if (moneyMoveInfo.FromSource.UseInKassaOperations && !Config.DisableCashPoint) {
            cashPointOperationsExchangeItemFrom = new OperationsExchangeItemsFactory().GetOpenedOperationExchangeItem(
                                                                                        filialIdFrom
                                                                                       , OperationsExchangeTypes.CashPoint
                                                                                       , false
                                                                                       , transaction
                                                                                      );
          }

          // The base outgoing payment carries the rule-adjusted amount sumFromToCashPoint and is
          // tied to operationFrom.Id.
          var paymentFrom = new PaymentItemsFactory().AddPayment(MoneyDirection.Out
                , ""
                , null
                , null
                , null
                , accountingDate
                , null
                , PaymentCategories.Config.PaysCategoryBaseMoneyMove
                , ""
                , userId
                , userName
                , description
                , sumFromToCashPoint
                , 1
                , ""
                , moneyMoveInfo.FromSource
                , filialIdFrom
                , companyIdFrom
                , false
                , cashPointOperationsExchangeItemFrom
                , false
                , operationFrom.Id
                , -1
                , transaction);
          // The worker is set on the payment after it is created, so a second write is needed, and
          // a failed Update aborts with the payment's LastError.
          if (moneyMoveInfo.FromUserId > 0) {
            var user = new UserItemsFactory().GetUser(moneyMoveInfo.FromUserId, false, transaction);
            paymentFrom.LinkedWorkerId = user.ID;
            paymentFrom.LinkedWorkerName = user.FIO;
            if (!paymentFrom.Update(transaction)) {
              throw new Exception("ошибка обновления платежа: " + paymentFrom.LastError);
            }
          }

          // The commission is a separate payment on the same source and exchange item, under the
          // acquiring-commission category.
          if (comissionSumForPaymentFrom > 0) {
            new PaymentItemsFactory().AddPayment(MoneyDirection.Out
                  , ""
                  , null
                  , null
                  , null
                  , accountingDate
                  , null
                  , PaymentCategories.Config.PaysCategoryAcquiringCommission
                  , ""
                  , userId
                  , userName
                  , comissionPaymentDescription
                  , comissionSumForPaymentFrom
                  , 1
                  , ""
                  , moneyMoveInfo.FromSource
                  , filialIdFrom
                  , companyIdFrom
                  , false
                  , cashPointOperationsExchangeItemFrom
                  , false
                  , operationFrom.Id
                  , -1
                  , transaction);
          }
        } else {
          #region создание начислений

          // A deferred side gets a calculation instead of a payment, with the same adjusted amount
          // and linked to the operation's Id and type.
          new CalculationItemsFactory().AddCalculation(
            filialIdFrom
            , companyIdFrom
            , MoneyDirection.Out
            , ""
            , null
            , null
            , null
            , accountingDate
            , false
            , null
            , PaymentCategories.Config.PaysCategoryBaseMoneyMove
            , ""
            , userId
            , userName
            , description
            , ""
            , sumFromToCashPoint
            , decimal.Zero
            , ""
            , DateTime2.MinSystemDate
            , DateTime2.MinSystemDate
            , -1
            , ""
            , 0
            , operationFrom.Id
            , operationFrom.OperationType
            , transaction);

          #endregion
          // The deferred commission is likewise a calculation, written only when the rule produced
          // a positive amount.
          if (comissionSumForPaymentFrom > 0) {
            new CalculationItemsFactory().AddCalculation(
              filialIdFrom
              , companyIdFrom
              , MoneyDirection.Out
              , ""
              , null
              , null
              , null
              , accountingDate
              , false
              , null
              , PaymentCategories.Config.PaysCategoryAcquiringCommission
              , ""
              , userId
              , userName
              , comissionPaymentDescription
              , ""
              , comissionSumForPaymentFrom
              , decimal.One
              , ""
              , DateTime2.MinSystemDate
              , DateTime2.MinSystemDate
              , -1
              , ""
              , 0
              , operationFrom.Id
              , operationFrom.OperationType
              , transaction);
          }
        }
      }
      // The target side mirrors the source side, using the To filial, company, source and
      // operationTo.
      if (moneyMoveInfo.ToContains) {
        if (!moneyMoveInfo.ToUseDeferPay) {
          OperationsExchangeItem cashPointOperationsExchangeItemTo = null;
          if (moneyMoveInfo.ToSource.UseInKassaOperations && !Config.DisableCashPoint) {
            cashPointOperationsExchangeItemTo = new OperationsExchangeItemsFactory().GetOpenedOperationExchangeItem(
                                                                                        filialIdTo
                                                                                       , OperationsExchangeTypes.CashPoint
                                                                                       , false
                                                                                       , transaction
                                                                                      );
          }

          // The incoming payment uses sumTo, which a rule may have reduced below sumFrom.
          var paymentTo = new PaymentItemsFactory().AddPayment(MoneyDirection.In
                , ""
                , null
                , null
                , null
                , accountingDate
                , null
                , PaymentCategories.Config.PaysCategoryBaseMoneyMove
                , ""
                , userId
                , userName
                , description
                , sumTo
                , 1
                , ""
                , moneyMoveInfo.ToSource
                , filialIdTo
                , companyIdTo
                , false
                , cashPointOperationsExchangeItemTo
                , false
                , operationTo.Id
                , -1
                , transaction);
          // As on the source side, a linked worker requires an extra Update of the payment.
          if (moneyMoveInfo.ToUserId > 0) {
            var user = new UserItemsFactory().GetUser(moneyMoveInfo.ToUserId, false, transaction);
            paymentTo.LinkedWorkerId = user.ID;
            paymentTo.LinkedWorkerName = user.FIO;
            if (!paymentTo.Update(transaction)) {
              throw new Exception("ошибка обновления платежа: " + paymentTo.LastError);
            }
          }

          // The receiving side's commission is still an outgoing payment, charged to ToSource.
          if (comissionSumForPaymentTo > 0) {
            new PaymentItemsFactory().AddPayment(MoneyDirection.Out
                  , ""
                  , null
                  , null
                  , null
                  , accountingDate
                  , null
                  , PaymentCategories.Config.PaysCategoryAcquiringCommission
                  , ""
                  , userId
                  , userName
                  , comissionPaymentDescription
                  , comissionSumForPaymentTo
                  , 1
                  , ""
                  , moneyMoveInfo.ToSource
                  , filialIdTo
                  , companyIdTo
                  , false
                  , cashPointOperationsExchangeItemTo
                  , false
                  , operationTo.Id
                  , -1
                  , transaction);
          }
        } else {
          #region создание начислений

          // The deferred incoming amount is recorded as a calculation on operationTo.
          new CalculationItemsFactory().AddCalculation(
            filialIdTo
            , companyIdTo
            , MoneyDirection.In
            , ""
            , null
            , null
            , null
            , accountingDate
            , false
            , null
            , PaymentCategories.Config.PaysCategoryBaseMoneyMove
            , ""
            , userId
            , userName
            , description
            , ""
            , sumTo
            , decimal.One
            , ""
            , DateTime2.MinSystemDate
            , DateTime2.MinSystemDate
            , -1
            , ""
            , 0
            , operationTo.Id
            , operationTo.OperationType
            , transaction);

          #endregion
          // The commission for a deferred target side is an outgoing calculation under the
          // acquiring-commission category.
          if (comissionSumForPaymentTo > 0) {
            #region создание начислений

            new CalculationItemsFactory().AddCalculation(
              filialIdTo
              , companyIdTo
              , MoneyDirection.Out
              , ""
              , null
              , null
              , null
              , accountingDate
              , false
              , null
              , PaymentCategories.Config.PaysCategoryAcquiringCommission
              , ""
              , userId
              , userName
              , comissionPaymentDescription
              , ""
              , comissionSumForPaymentTo
              , decimal.One
              , ""
              , DateTime2.MinSystemDate
              , DateTime2.MinSystemDate
              , -1
              , ""
              , 0
              , operationTo.Id
              , operationTo.OperationType
              , transaction);

            #endregion
          }
        }
      }

      // In the Internal case operationTo has the same Id as operationFrom, so the Id check keeps
      // it from being added twice.
      if (operationFrom != null) operations.Add(operationFrom);
      if (operationTo != null && operations.Count(x => x.Id == operationTo.Id) == 0)
        operations.Add(operationTo);


      // Tracks processed payments by Id so that each payment gets its documents once, even if it
      // is returned by more than one operation.
      var proccessedPayments = new List<PayTask>();

      foreach (var operation in operations) {
        // The operation is recalculated after all its payments and calculations exist and before
        // its payments are read back.
        operation.RecalcOperation(transaction);

        var payments = operation.GetPayments(transaction);

        // Custom parameters are applied to every payment of the operation, before documents are
        // created.
        StrategyHelper.Instance.SetCustomMoneyObjectsParams(operation, payments, null, transaction);

        foreach (var payment in payments) {
          if (proccessedPayments.Count(x => x.Id == payment.Id) == 0) {
            // Each payment's SourceTypeId must resolve to a known source; otherwise the whole move
            // fails.
            var source = SourcesManager.GetSourceByCode(payment.SourceTypeId);
            if (source == null) {
              throw new Exception("источник не найден");
            }

            // Creates the documents for this payment within the same transaction.
            StrategyHelper.Instance.CreatePaymentDocumentsStrategy(userId, userName, operation, null, payment, false, false, transaction);
            proccessedPayments.Add(payment);
          }
        }
      }

      // Returns one operation for an internal or one-sided move, or two otherwise, with the source
      // side first.
      return operations;
    }
  }
}
