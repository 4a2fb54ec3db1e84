/*
 * A lead webhook body: the common header plus lead id and lead details.
 */
namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class WebhookLead : WebhookInfo
    {
        public string leadId { get; set; } = "";
        public WebhookLeadInfo lead { get; set; }

    }
}
