/*
 * Maps the send-message reply. Manager.SendMessage checks errors first and otherwise takes the
 * first entry of data.ids as the message id.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.Teletype.Models
{
    public class SendMessageResponse
    {
        public bool success { get; set; }
        public SendMessageResponseData data { get; set; }
        public List<ResponseError> errors { get; set; }
    }
    public class SendMessageResponseData
    {
        public List<string> ids { get; set; }
    }
}
