using System;

namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
    /// <summary>
    /// Top-level object sent for receipt registration. The parameterless constructor leaves receipt
    /// and service null.
    /// </summary>
    public class AtolPrintObject
    {
        public AtolPrintObject() { }
        public AtolPrintObject(string currentExternalId, AtolReceipt currentReceipt, DateTime currentTimeStamp)
        {
            timestamp = currentTimeStamp;
            external_id = currentExternalId;
            receipt = currentReceipt;
            // Always sends an empty callback URL, so no callback address is ever set from this
            // code.
            service = new AtolSerice() { callback_url = "" };
        }

        /// <summary>
        /// Внешний идентификатор
        /// </summary>
        public string external_id { get; set; } = "";

        /// <summary>
        /// Дата и время формирования чека в формате ISO 8601
        /// </summary>
        public DateTime timestamp { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// Содержит информацию о чеке: список покупок, тип налогов и т.д.
        /// </summary>
        public AtolReceipt receipt { get; set; }

        public AtolSerice service { get; set; }
    }
}
