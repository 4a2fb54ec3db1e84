/*
 * Server response whose data property holds a MangoEventsPack, next to the inherited error text
 * and state code.
 */
using MangoCalls.Dto;

namespace DRADELIN.Base.Telephony.Interaction.Vats.Model {
    public class SrvRecordsResponse:SrvResponse {
        /// <summary>
        /// значимая информация
        /// </summary>
        public MangoEventsPack data { get; set; }

    }
}
