/*
 * Wraps a list of sent Umnico messages, empty when the field is absent.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class SendMessageResult
    {
        public List<WebhookMessageInfo> messages { get; set; } = new List<WebhookMessageInfo>();
    }
}
