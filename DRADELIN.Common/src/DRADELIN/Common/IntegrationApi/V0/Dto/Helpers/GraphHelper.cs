/*
 * Copies one payment-graph entry, a KassaPaymentInfo, field by field into a KassaPaymentInfoDto.
 * ContractHelpers.ToDto uses it for a contract's current payments, only after it has already
 * called SetCurrentSum on each of them. The list members PenyPeriods, AdditionalItems,
 * PaymentItems and OverdueItems are assigned by reference, so the DTO and its source share the
 * same list objects. Changing one of those lists through either side therefore changes it for
 * both.
 */
#region

using DRADELIN.Base.FinTech.PaymentGraph;

#endregion

namespace DRADELIN.Common.IntegrationApi.V0.Dto.Helpers
{
	public static class GraphHelper
	{
		#region Методы

		/// <summary>
		/// A null input returns null, so a Select over payments can put null entries into the
		/// resulting list. Values are taken as they stand at call time, so CurrentSum and the saldo
		/// fields must already be computed by the caller.
		/// </summary>
		public static KassaPaymentInfoDto ToDto(this KassaPaymentInfo instance)
		{
			if (instance == null)
			{
				return null;
			}

			return new KassaPaymentInfoDto
			{
				UpperSum = instance.UpperSum,
				PenyPeriods = instance.PenyPeriods,
				AdditionalItems = instance.AdditionalItems,
				RecalculationSumAccountingType = instance.RecalculationSumAccountingType,
				OperationId = instance.OperationId,
				PaymentTitle = instance.PaymentTitle,
				Comment = instance.Comment,
				PaymentId = instance.PaymentId,
				PaymentDate = instance.PaymentDate,
				TotalPaymentSumm = instance.TotalPaymentSumm,
				TotalCalculationSum = instance.TotalCalculationSum,
				IsPartPayment = instance.IsPartPayment,
				CurrentSum = instance.CurrentSum,
				AccountingType = instance.AccountingType,
				BaseSumm = instance.BaseSumm,
				PartBaseSumm = instance.PartBaseSumm,
				TotalBaseSumm = instance.TotalBaseSumm,
				PercentSumm = instance.PercentSumm,
				PartPercentSumm = instance.PartPercentSumm,
				DaylyPaymentSum = instance.DaylyPaymentSum,
				NextPeriodDaylyPaymentSum = instance.NextPeriodDaylyPaymentSum,
				TotalPercentSum = instance.TotalPercentSum,
				RecalculationSumm = instance.RecalculationSumm,
				RecalculationPercentSum = instance.RecalculationPercentSum,
				InputSumms = instance.InputSumms,
				OverdueDaysCount = instance.OverdueDaysCount,
				CalculatedOverdueDaysCount = instance.CalculatedOverdueDaysCount,
				PaymentType = instance.PaymentType,
				CurrentPaymentType = instance.CurrentPaymentType,
				CurrentPaymentTypeTitle = instance.CurrentPaymentTypeTitle,
				PaymentTypeTitle = instance.PaymentTypeTitle,
				PaymentItems = instance.PaymentItems,
				OverdueItems = instance.OverdueItems,
				ResultSaldo = instance.ResultSaldo,
				RecalculationSaldoSum = instance.RecalculationSaldoSum,
				RecalculationBaseSum = instance.RecalculationBaseSum,
				TotalResultSaldo = instance.TotalResultSaldo,
				NextTotalPercentSum = instance.NextTotalPercentSum,
				NextTotalBaseSum = instance.NextTotalBaseSum
			};
		}
		#endregion
	}
}
