/*
 * A message attached to an Umnico lead; unread and data stay null when absent, unlike timestamp.
 */
namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class MessageLeadInfo
    {
        //DRADELIN.Base.Integration.Umnico.Classes.MessageLeadInfo
        public string unread { get; set; }
        public string timestamp { get; set; } = "";
        public bool incoming { get; set; }
        public MessageInfo data { get; set; }
    }     
}
