/*
 * Describes one credit application as reported back: its number and date, lender, obligation and
 * credit types, approval outcome and rejection details. Most values are plain text; only the dates
 * and the rejected amount are typed.
 */
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
    public class RequestData
    {
        public string RequestNumber { get; set; }
        public DateTime? RequestDate { get; set; }
        public string LenderType { get; set; }
        public string ObligationType { get; set; }
        public string CreditType { get; set; }
        public string CommunicationType { get; set; }
        public string SuccessType { get; set; }
        public DateTime? SuccessDueDate { get; set; }
        public string RejectCurrency { get; set; }
        public decimal? RejectAmount { get; set; }
        /// <summary>
        /// Example: "RUB" and 50000 give "RUB 50000", formatted with the current culture; if either
        /// part is missing the result is null.
        /// </summary>
        public string RejectAmountWithCurrency { get => RejectCurrency != null && RejectAmount.HasValue? String.Format("{0} {1}", RejectCurrency, RejectAmount.Value): null; }
        public DateTime? RejectDate { get; set; }
        public string RejectReason { get; set; }
        public string SuccessCreditType { get; set; }
        public string AggreementNumber { get; set; }
        public string CreditDefaultType { get; set; }
        public String CreditFinished { get; set; }
    }
}
