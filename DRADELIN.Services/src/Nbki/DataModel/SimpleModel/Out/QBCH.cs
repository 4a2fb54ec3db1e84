/*
 * Groups one QBCH result: the client, its payments and its prohibitions. Unlike CreditHistory,
 * these lists are settable and start null, so readers must check them before iterating.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Services.Nbki.DataModel.SimpleModel.ModelsQBCH;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out
{
    public class QBCHData
    {
        public System.Collections.Generic.List<PaymentData> Payments { get; set; }
        public DRADELIN.Services.Nbki.DataModel.SimpleModel.ModelsQBCH.Client Client { get; set; }
        public System.Collections.Generic.List<ProhibitionData> Prohibitions { get; set; }
    }
    public class PaymentData
    {
        public string ContractId { get; set; }
        public System.DateTime DatePayment { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// A double, not a decimal like the other amounts, so cent values may not be held exactly.
        /// </summary>
        public double Value { get; set; }
    }
    public class ProhibitionData
    {
        public System.DateTime ApplicationDate { get; set; }
        public string ApplicationTime { get; set; }
        public System.DateTime StartDate { get; set; }
        public string Type { get; set; }
    }
}
