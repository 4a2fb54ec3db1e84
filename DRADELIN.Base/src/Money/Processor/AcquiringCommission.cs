/*
 * Records an outgoing acquiring-commission payment through PaymentItemsFactory.AddPayment, inside
 * the caller's database transaction and linked to the triggering operation by its Id.
 * ExternalAddAcquiringCommission takes a ready commission amount and an external source name and
 * writes it as is. AddAcquiringCommission works the amount out itself from the source's percentage
 * and minimum settings for the direction of the payment. Both reject a null source before writing
 * anything. The second returns null when no commission applies.
 */
using System;
using Tortalor.Aquilon2.Core;
using System.Data;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Common;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.OperationsExchange;

namespace DRADELIN.Base.Money.Processor {
  /// <summary>
  /// Добавление комиссии за эквайринг в случае внешних источников
  /// </summary>
  public class ExternalAddAcquiringCommission {

    /// <summary>
    /// Добавление комиссии за эквайринг в случае внешних источников
    /// </summary>
    /// <param name="operation">запись списка операций</param>
    /// <param name="accountingTime">учетное время</param>
    /// <param name="filialId">код филиала</param>
    /// <param name="companyId">код компании</param>
    /// <param name="contract">договор</param>
    /// <param name="comissionSum">сумма</param>
    /// <param name="originalSource">источник списания</param>
    /// <param name="externalSource">название внешнего источника</param>
    /// <param name="transactionCode">код транзакции</param>
    /// <param name="ignoreOperationExchange">игнорировать обмен операциями</param>
    /// <param name="transaction">текущая транзакция</param>
    /// <exception cref="System.ArgumentException">не указан источник списания</exception>
    public static PayTask Execute(Operation operation,
                                  DateTime accountingTime,
                                  long filialId,
                                  long companyId,
                                  BaseDogovor contract,
                                  double comissionSum,
                                  SourceObject originalSource,
                                  string externalSource,
                                  string transactionCode,
                                  bool ignoreOperationExchange,
                                  IDbTransaction transaction) {

      // The check runs before any write, so a missing source fails with ArgumentException and
      // leaves no partial payment in the transaction.
      if (originalSource == null) {
        throw new ArgumentException("не указан источник списания");
      }

      // The payment is outgoing whatever the sign of comissionSum, because Math.Abs turns e.g.
      // -12.5 into 12.5. transactionCode is both the payment code and the bracketed suffix of the
      // description, e.g. "Комиссия за эквайринг <externalSource> [T1]". Contract user types are
      // read only when a contract is given; otherwise null is passed. originalSource is passed as
      // given, without the linked-source substitution that AddAcquiringCommission performs.
      return new PaymentItemsFactory().AddPayment(MoneyDirection.Out
                  , transactionCode
                  , contract
                  , null
                  , null
                  , accountingTime
                  , contract != null ? contract.GetUserTypes(transaction) : null
                  , PaymentCategories.Config.PaysCategoryAcquiringCommission
                  , ""
                  , operation.OwnerId
                  , operation.OwnerTitle
                  , "Комиссия за эквайринг " + externalSource + " [" + transactionCode + "]"
                  , Math.Abs(comissionSum)
                  , 1
                  , ""
                  , originalSource
                  , filialId
                  , companyId
                  , ignoreOperationExchange
                  , null
                  , false
                  , operation.Id
                  , 0
                  , transaction);
    }
  }

  /// <summary>
  /// Добавление комиссии за эквайринг
  /// </summary>
  public class AddAcquiringCommission {
    
    /// <summary>
    /// Добавление комиссии за эквайринг
    /// </summary>
    /// <param name="operation">запись списка операций</param>
    /// <param name="accountingTime">учетное время</param>
    /// <param name="filialId">код филиала</param>
    /// <param name="companyId">код компании</param>
    /// <param name="contract">договор</param>
    /// <param name="paymentSum">сумма платежа</param>
    /// <param name="originalSource">источник списания</param>
    /// <param name="ignoreOperationExchange">игнорировать обмен операциями</param>
    /// <param name="transaction">текущая транзакция</param>
    /// <exception cref="System.ArgumentException">не указан источник списания</exception>
    public static PayTask Execute(Operation operation,
                                  DateTime accountingTime,
                                  long filialId,
                                  long companyId,
                                  BaseDogovor contract,
                                  double paymentSum,
                                  SourceObject originalSource,
                                  bool ignoreOperationExchange,
                                  IDbTransaction transaction) {

      // Stays null when the source is the inner one, when the direction is neither In nor Out, or
      // when the rate for the direction is zero or negative; that null is what Execute returns.
      PayTask payment = null;

      if (originalSource == null) {
        throw new ArgumentException("не указан источник списания");
      }
      // The direction comes from the sign of paymentSum, while the commission below is computed
      // from its absolute value.
      var direction = MoneyHelpers.GetDirectionBySum(paymentSum);
      // Internal moves never produce a commission, so the whole calculation is skipped for the
      // inner source code.
      if (originalSource.Code != SourcesManager.InnerSourceCode) { // комиссии начисляются только для внешних источников
        // When a linked source exists and the balance is not moved to it, the commission payment
        // goes to the linked source. Rates, minimums and the title in the description still come
        // from originalSource.
        var originalSourceToWork = originalSource.LinkedSource != null && !originalSource.MoveBalanceToLinkedSource
            ? originalSource.LinkedSource
            : originalSource;
        // The incoming branch uses only the In settings, and a rate of 0 disables it.
        if (direction == MoneyDirection.In && originalSource.CommissionIn > 0) {// комиссия по приходу
          var commissionStr = originalSource.CommissionIn + "%";
          var comissionSum = DRADELIN.Base.Utils.CommonTools.GetFloatPercentSumm(Math.Abs(paymentSum), originalSource.CommissionIn);
          // A positive minimum replaces a smaller computed commission and switches the label from
          // a percentage to an amount. Example: CommissionIn 2 and MinCommissionIn 50 give the
          // label "2%"; if the computed sum is 20, which is below 50, the sum becomes 50 and the
          // label "50 р.".
          if (originalSource.MinCommissionIn > 0 && comissionSum < originalSource.MinCommissionIn) {
            comissionSum = originalSource.MinCommissionIn;
            commissionStr = originalSource.MinCommissionIn + " р.";
          }

          // Even for an incoming payment the commission is recorded as Out. Unlike the external
          // variant, the contract's BaseObjectSlave1 is passed here when a contract is present.
          payment = new PaymentItemsFactory().AddPayment(MoneyDirection.Out
                  , ""
                  , contract
                  , contract != null ? contract.BaseObjectSlave1 : null
                  , null
                  , accountingTime
                  , contract != null ? contract.GetUserTypes(transaction) : null
                  , PaymentCategories.Config.PaysCategoryAcquiringCommission
                  , ""
                  , operation.OwnerId
                  , operation.OwnerTitle
                  , "Комиссия за эквайринг " + originalSource.Title + " (" + commissionStr + ")"
                  , comissionSum
                  , 1
                  , ""
                  , originalSourceToWork
                  , filialId
                  , companyId
                  , ignoreOperationExchange
                  , null
                  , false
                  , operation.Id
                  , 0
                  , transaction);
        } else if (direction == MoneyDirection.Out && originalSource.CommissionOut > 0) { // комиссия по расходу
          // Mirrors the incoming branch using CommissionOut and MinCommissionOut; keep the two
          // branches in step when changing either.
          var commissionStr = originalSource.CommissionOut + "%";
          var comissionSum = DRADELIN.Base.Utils.CommonTools.GetFloatPercentSumm(Math.Abs(paymentSum), originalSource.CommissionOut);
          if (originalSource.MinCommissionOut > 0 && comissionSum < originalSource.MinCommissionOut) {
            comissionSum = originalSource.MinCommissionOut;
            commissionStr = originalSource.MinCommissionOut + " р.";
          }

          payment = new PaymentItemsFactory().AddPayment(MoneyDirection.Out
                  , ""
                  , contract
                  , contract != null ? contract.BaseObjectSlave1 : null
                  , null
                  , accountingTime
                  , contract != null ? contract.GetUserTypes(transaction) : null
                  , PaymentCategories.Config.PaysCategoryAcquiringCommission
                  , ""
                  , operation.OwnerId
                  , operation.OwnerTitle
                  , "Комиссия за эквайринг " + originalSource.Title + " (" + commissionStr + ")"
                  , comissionSum
                  , 1
                  , ""
                  , originalSourceToWork
                  , filialId
                  , companyId
                  , ignoreOperationExchange
                  , null
                  , false
                  , operation.Id
                  , 0
                  , transaction);
        }
      }
      // Returns the single commission payment, or null as described above.
      return payment;
    }
  }

}
