/*
 * Common header of every Umnico webhook body; Manager.ProcessMessages parses this first and, based
 * on WebhookType, decides whether to parse the full message.
 */
using DRADELIN.Base.Chat;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    //DRADELIN.Base.Integration.Umnico.Classes.WebhookInfo
    public class WebhookInfo
    {
        public string type { get; set; } = "";
        public string accountId { get; set; } = "";

        [Newtonsoft.Json.JsonIgnore]
        public WebhookType WebhookType
        {
            get
            {
                return UmnicoUtils.GetWebhookType(this.type);
            }
        }
    }
}
