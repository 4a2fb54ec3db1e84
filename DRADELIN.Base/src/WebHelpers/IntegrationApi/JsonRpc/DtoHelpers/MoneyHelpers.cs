/*
 * Maps payment tasks and calculations to their JSON-RPC DTOs through extension methods. Both
 * mappings copy the same money fields and apply one date rule. The calculation mapping also adds
 * payment state, linked-object data and a contract chosen from two slave-object slots. Neither
 * method reads or keeps shared state, so they can be called in any order.
 */
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Payments;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.DtoHelpers
{
  /// <summary>
  /// Interval dates produced here are never null: a value that is not after MinSystemDate is sent
  /// as MinSystemDate itself, without UTC conversion, while the accounting date is always converted
  /// with no such check.
  /// </summary>
  public static class MoneyHelpers
  {
    /// <summary>
    /// Maps a payment task to its DTO and returns null for a null task.
    /// </summary>
    public static PaymentDto ToDto(this PayTask instance)
    {
      // Because of the early return, a null task yields null rather than a DTO whose fields hold
      // defaults.
      if (instance == null) return null;

      // Example: an AmountIntervalBegin equal to MinSystemDate fails the strict greater-than test
      // and is sent as MinSystemDate unchanged, while a date one day later passes and is sent
      // converted to UTC.
      return new PaymentDto
             {
               Id = instance.Id,
               Sum = instance.Sum,
               Direction = instance.Direction,
               CategoryId = instance.CategoryId,
               CategoryTItle = instance.CategoryTitle,
               SubCategory = instance.SubCategory,
               Description = instance.MoneyDescription,
               AccountingDate = (instance.AccountingDate).ToUniversalTime(),
               Amount = instance.Amount,
               AmountTitle = instance.AmountTitle,
               AmountIntervalBegin = (instance.AmountIntervalBegin > OBBELOR.Libs.DateTime2.MinSystemDate)
                                       ? instance.AmountIntervalBegin.ToUniversalTime()
                                       : OBBELOR.Libs.DateTime2.MinSystemDate,
               AmountIntervalEnd = (instance.AmountIntervalEnd > OBBELOR.Libs.DateTime2.MinSystemDate)
                                      ? instance.AmountIntervalEnd.ToUniversalTime()
                                      : OBBELOR.Libs.DateTime2.MinSystemDate,
             };
    }

    /// <summary>
    /// Maps a calculation to its DTO with the same date rules as the payment mapping, plus the
    /// payment state and linked-object fields.
    /// </summary>
    public static CalculationDto ToDto(this CalculationInfo instance)
    {
      // A null calculation returns here, before any field is read, including the slave-object
      // fields used below.
      if (instance == null) return null;

      // The fields up to AmountIntervalEnd repeat the payment mapping line for line, so the two
      // DTOs agree on money and date values only while both copies stay alike.
      var calc = new CalculationDto
                 {
                   Id = instance.Id,
                   Sum = instance.Sum,
                   Direction = instance.Direction,
                   CategoryId = instance.CategoryId,
                   CategoryTItle = instance.CategoryTitle,
                   SubCategory = instance.SubCategory,
                   Description = instance.MoneyDescription,
                   AccountingDate = (instance.AccountingDate).ToUniversalTime(),
                   Amount = instance.Amount,
                   AmountTitle = instance.AmountTitle,
                   AmountIntervalBegin = (instance.AmountIntervalBegin > OBBELOR.Libs.DateTime2.MinSystemDate)
                                           ? instance.AmountIntervalBegin.ToUniversalTime()
                                           : OBBELOR.Libs.DateTime2.MinSystemDate,
                   AmountIntervalEnd = (instance.AmountIntervalEnd > OBBELOR.Libs.DateTime2.MinSystemDate)
                                          ? instance.AmountIntervalEnd.ToUniversalTime()
                                          : OBBELOR.Libs.DateTime2.MinSystemDate,
                   PaymentResultState = instance.PaymentResultState,
                   ToPaymentSum = instance.ToPaymentSum,
                   LinkedObjectId = instance.LinkedObjectId,
                   LinkedObjectName = instance.LinkedObjectName,
                 };

      // The first slave object takes priority. The second pair is used only when the first is not
      // a contract. If neither is a contract, the contract fields stay unset.
      if (instance.FirstSlaveObjectType == BaseObjectTypes.Contract)
      {
        calc.ContractId = instance.FirstSlaveObjectId;
        calc.ContractNumber = instance.FirstSlaveObjectName;
      }
      else if (instance.SecondSlaveObjectType == BaseObjectTypes.Contract)
      {
        // Example: if the first slot holds a non-contract object and the second holds a contract,
        // the second pair's id and name are copied.
        calc.ContractId = instance.SecondSlaveObjectId;
        calc.ContractNumber = instance.SecondSlaveObjectName;
      }

      return calc;
    }
  }
}
