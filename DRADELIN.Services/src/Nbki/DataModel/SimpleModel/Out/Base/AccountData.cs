/*
 * Flattens one credit account for display. Raw amounts and dates are nullable, and each
 * WithCurrency property derives a "currency amount" string from one raw value plus the shared
 * Currency field, returning null when either is missing. Payments holds the per-period payment
 * statuses, and two totals are computed on every read, one from that list and one from the three
 * fail counters, so neither can drift from its inputs.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
    public class AccountData
    {
        public string Type { get; set; }
        public string Relation { get; set; }
        public string Currency { get; set; }

        public decimal? AggreementLimitAmount { get; set; }
        /// <summary>
        /// Example: Currency "RUB" and a limit of 150000.50 give "RUB 150000.50", formatted with
        /// the current culture; a null Currency or a null limit gives null, never a partial string.
        /// </summary>
        public string AggreementLimitAmountWithCurrency { get => AggreementLimitAmount.HasValue && Currency != null ? $"{Currency} {AggreementLimitAmount.Value}" : null; }
        public string AggreementFullCostAmount { get; set; }
        public DateTime? AggreementFinalPaymentDate { get; set; }
        public DateTime? AggreementFinalPaymentDatePercents { get; set; }
        public string AggreementPaymentType { get; set; }
        public string AggreementPaymentTypePercents { get; set; }
        /// <summary>
        /// Get-only and created with the object, so it is never null and callers add entries rather
        /// than replace the list.
        /// </summary>
        public List<PaymentTimeEnumeration> Payments { get; } = new List<PaymentTimeEnumeration>();
        public DateTime? StateOpenDate { get; set; }
        public string StateStatus { get; set; }
        public int? StateStatusCode { get; set; }
        public DateTime? StateStatusDate { get; set; }
        public DateTime? StateLastPaymentDate { get; set; }
        public string StateFullAcomplished { get; set; }
        public DateTime? StateLastUpdateDate { get; set; }
        public decimal? BalanceTotalPaymentAmount { get; set; }
        public string BalanceTotalPaymentAmountWithCurrency { get => BalanceTotalPaymentAmount.HasValue && Currency != null ? $"{Currency} {BalanceTotalPaymentAmount.Value}" : null; }
        public decimal? BalanceArrearsAmount { get; set; }
        public string BalanceArrearsAmountWithCurrency { get => BalanceArrearsAmount.HasValue && Currency != null ? $"{Currency} {BalanceArrearsAmount.Value}" : null; }
        public decimal? BalanceFailedAmount { get; set; }
        public string BalanceFailedAmountWithCurrency { get => BalanceFailedAmount.HasValue && Currency != null ? $"{Currency} {BalanceFailedAmount.Value}" : null; }
        public decimal? BalanceNextPaymentAmount { get; set; }
        public string BalanceNextPaymentAmountWithCurrency { get => BalanceNextPaymentAmount.HasValue && Currency != null ? $"{Currency} {BalanceNextPaymentAmount.Value}" : null; }
        public string CollateralType { get; set; }
        public string CollateralValue { get; set; }
        /// <summary>
        /// CollateralValue is already text, so an empty string counts as missing here, as well as
        /// null.
        /// </summary>
        public string CollateralValueWithCurrency { get => !String.IsNullOrEmpty(CollateralValue) && Currency != null ? $"{Currency} {CollateralValue}" : null; }
        public DateTime? CollateralValueDate { get; set; }
        public DateTime? CollateralValueDateDue { get; set; }
        public decimal? GuarantorSumm { get; set; }
        public string GuarantorSummWithCurrency { get => GuarantorSumm.HasValue && Currency != null ? $"{Currency} {GuarantorSumm.Value}" : null; }
        public string GuarantorValue { get; set; }
        public DateTime? GuarantorDateDue { get; set; }
        public decimal? BankGuarantorSumm { get; set; }
        public string BankGuarantorSummWithCurrency { get => BankGuarantorSumm.HasValue && Currency != null ? $"{Currency} {BankGuarantorSumm.Value}" : null; }
        public string BankGuarantorValue { get; set; }
        public DateTime? BankGuarantorDateDue { get; set; }
        public string BankGuarantorSpecialCases { get; set; }
        /// <summary>
        /// Missing counters count as zero: 2, null and 1 give 3, and all null give 0.
        /// </summary>
        public int PaymentFailsTotal => (PaymentFails1 ?? 0) + (PaymentFails2 ?? 0) + (PaymentFails3 ?? 0);
        public int? PaymentFails1 { get; set; }
        public int? PaymentFails2 { get; set; }
        public int? PaymentFails3 { get; set; }
        /// <summary>
        /// Counts every entry in Payments, Unknown ones included.
        /// </summary>
        public int PaymentsTotalCount => Payments.Count;
    }
}
