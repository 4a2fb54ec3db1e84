/*
 * Carries display data for one bank card: its type, flags for usage and main card, display
 * strings, and holder and bank names.
 */
using System;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection
{
    public class BankCardDto
    {
        public CardType CardType { get; set; }
        public bool IsNotUsing { get; set; }
        public bool IsMainCard { get; set; }
        public string DisplayCardType { get; set; } = "";
        public string ClearingNumber { get; set; } = "";
        public string DisplayNumber { get; set; } = "";
        public string ClientName { get; set; } = "";
        /// <summary>
        /// An unset date holds the OBBELOR DateTime2.MinSystemDate value, not DateTime.MinValue.
        /// </summary>
        public DateTime ValidDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        public string BankName { get; set; } = "";

    }
}
