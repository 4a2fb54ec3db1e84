/*
 * Converts an Operation into the OperationDto sent by the JSON-RPC API, returning null for a null
 * operation.
 */
using DRADELIN.Base.Operations;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.DtoHelpers
{
  public static class OperationHelpers
  {
    public static OperationDto ToDto(this Operation instance)
    {
      if (instance == null) return null;

      // The id becomes a string and the accounting date is converted to UTC. Interval dates at or
      // below MinSystemDate are replaced by MinSystemDate, so an earlier value never reaches the
      // DTO.
      return new OperationDto
             {
               OperationId = instance.Id.ToString(),
               Sum = instance.Sum,
               AccountingDate = instance.AccountingDate.ToUniversalTime(),
               Direction = instance.Direction,
               OperationType = instance.OperationType,
               OperationTypeTitle = instance.OperationTypeTitle,
               Description = instance.MoneyDescription,
               Amount = instance.Amount,
               AmountTitle = instance.AmountTitle,
               AmountIntervalBegin = (instance.AmountIntervalBegin > OBBELOR.Libs.DateTime2.MinSystemDate)
                                       ? instance.AmountIntervalBegin
                                       : OBBELOR.Libs.DateTime2.MinSystemDate,
               AmountIntervalEnd = (instance.AmountIntervalEnd > OBBELOR.Libs.DateTime2.MinSystemDate)
                                      ? instance.AmountIntervalEnd
                                      : OBBELOR.Libs.DateTime2.MinSystemDate,
               PaymentResultState = instance.PaymentResultState,
               ToPaymentSum = instance.ToPaymentSum,
             };
    }
  }
}
