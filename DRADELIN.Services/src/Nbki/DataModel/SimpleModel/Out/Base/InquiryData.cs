/*
 * Describes one recorded inquiry; the date defaults to DateTime2.MinSystemDate, and
 * AmountWIthCurrency joins currency and amount with a space, or returns null if either is null.
 */
using OBBELOR.Libs;
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
    public class InquiryData
    {
        public DateTime InquryDate { get; set; } = DateTime2.MinSystemDate;
        public string Perioud { get; set; }
        public string Purpose { get; set; }
        public string Currency { get; set; }
        public string Amount { get; set; }
        public string AmountWIthCurrency { get => Currency != null && Amount != null ? $"{Currency} {Amount}" : null; }
    }
}
