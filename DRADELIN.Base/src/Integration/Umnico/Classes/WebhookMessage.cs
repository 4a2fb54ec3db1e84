/*
 * The body of an Umnico message webhook, returned by Manager.ProcessMessages for incoming and
 * outgoing message events.
 */
namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class WebhookMessage : WebhookInfo
    {
        public string leadId { get; set; } = "";
        public bool isNewLead { get; set; }
        public bool isNewCustomer { get; set; }        
        public WebhookMessageInfo message { get; set; }
    }
}
