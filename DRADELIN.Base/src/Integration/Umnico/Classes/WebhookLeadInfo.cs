/*
 * An Umnico lead as carried in webhooks and returned by Manager.GetLeads, with its customer and a
 * message record.
 */
using DRADELIN.Base.Integration.Wazzup24.Classes;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class WebhookLeadInfo
    {
        //DRADELIN.Base.Integration.Umnico.Classes.WebhookLeadInfo
        public string id { get; set; } = "";
        public bool read { get; set; }
        public string userId { get; set; } = "";
        public string statusId { get; set; } = "";
        public string amount { get; set; } = "";
        public string details { get; set; } = "";
        public string responseTime { get; set; } = "";
        public string createdAt { get; set; } = "";
        public string address { get; set; } = "";

        /// <summary>
        /// Reuses the Wazzup24 ChannelInfo shape, the same type Manager.GetChannels parses the
        /// Umnico integration list into.
        /// </summary>
        public Wazzup24.Classes.ChannelInfo socialAccount { get; set; }

        public CustomerInfo customer { get; set; }

        public MessageLeadInfo message { get; set; }
    }

}
