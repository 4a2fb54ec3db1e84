/*
 * Describes one toll-road charge for a car: when it happened, its sum and plaza, payment and
 * cancellation flags, and the bank details needed to pay it.
 */
using System;

namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class CkadSdkpResponse
    {
        public string CarNumber { get; set; }
        public string ID { get; set; }
        /// <summary>
        /// Nullable, so a charge can arrive without an offense date.
        /// </summary>
        public DateTime? OffenseDate { get; set; }
        /// <summary>
        /// Whole-number amount held as Int64, unlike FineData's nullable Sum.
        /// </summary>
        public Int64 Sum { get; set; }
        public string Plaza { get; set; }
        public bool Paid { get; set; }
        public string PaymentType { get; set; }
        public string PhotoID { get; set; }
        public string PurposeOfPayment { get; set; }
        public string PaymentName { get; set; }
        public string INN { get; set; }
        public string KPP { get; set; }
        public string Bank { get; set; }
        public string BIK { get; set; }
        public string AccountNumber { get; set; }
        public string CorrAccount { get; set; }
        public bool Cancelled { get; set; }
    }
}
