/*
 * Models one delivery status update from a Wazzup24 v3 webhook and maps its raw status string onto
 * the shared read-status enum.
 */
using System;
using DRADELIN.Base.Chat;

namespace DRADELIN.Base.Integration.Wazzup24.Classes.v3
{
    public class InputStatusV3
    {
        //DRADELIN.Base.Integration.Wazzup24.Classes.v3.InputStatusV3
        public string messageId { get; set; } = "";

        public DateTime timestamp { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        public string status { get; set; } = "";

        public ReadStatusTypes StatusType
        {
            get
            {
                // Here received maps to Delivered and there is no inbound case; any other or
                // differently cased string gives None.
                switch (this.status)
                {
                    case "sent": return ReadStatusTypes.Sent;
                    case "received": return ReadStatusTypes.Delivered;
                    case "read": return ReadStatusTypes.Read;
                    default: return ReadStatusTypes.None;
                }
            }
        }

        /// <summary>
        /// Kept as an untyped object, so any JSON error value can be held without a fixed shape.
        /// </summary>
        public object error { get; set; }
    }
}
