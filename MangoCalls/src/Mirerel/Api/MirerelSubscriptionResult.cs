/*
 * Subscription reply with its id and expires value, read from JSON.
 */
namespace MangoCalls.Mirerel.Api
{
    public class MirerelSubscriptionResult
    {
        public string subscriptionId { get; set; }
        public long expires { get; set; }
    }
}
