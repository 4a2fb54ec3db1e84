/*
 * Holds one message's retry attempt number and its pending delay.
 */
namespace DRADELIN.RabbitMq.DelayManager
{
    public class DelayCache
    {
        public int CountAttempt { get; set; }
        public int DelaySecond { get; set; }
    }
}
