/*
 * Content of an Umnico message; attachments starts as an empty list, so a payload without that
 * field gives an empty list rather than null.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    //DRADELIN.Base.Integration.Umnico.Classes.MessageInfo
    public class MessageInfo
    {
        public string text { get; set; } = "";
        public string url { get; set; } = "";
        public List<MessageAttachmentsInfo> attachments { get; set; } = new List<MessageAttachmentsInfo>();
    }
}
