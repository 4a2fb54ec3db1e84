/*
 * Paces redelivery of failed messages by waiting a growing delay per message, then telling the
 * caller how to settle it. One process-wide instance keeps a DelayCacheManager keyed by each
 * message's MessageId, so retry state carries across calls. CallDelay waits and advances or ends
 * the schedule; GetSuccess drops the entry.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Utils.Logging;
using DRADELIN.RabbitMq.DelayManager;

namespace DRADELIN.RabbitMq.DelayManager
{
    public class RabbitSession
    {
        private static RabbitSession _instance;
        /// <summary>
        /// Lazily creates the shared instance; the second check inside the lock stops racing
        /// threads from each building one.
        /// </summary>
        public static RabbitSession Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (StaticLock)
                {
                    Thread.MemoryBarrier();
                    return _instance ?? (_instance = new RabbitSession());
                }
            }
        }
        
        private static object StaticLock { get; } = new object();
        private DelayCacheManager _cacheManager { get; set; } = new DelayCacheManager();
        
        /// <summary>
        /// Delay awaited before the next try: attempt 2 waits 60 s, attempt 3 waits 300 s, and
        /// attempt 4 gets 0.
        /// </summary>
        private int GetDelaySeconds(int attempt)
        {
            switch (attempt)
            {
                case 1: return 5;
                case 2: return 60;
                case 3: return 300;
                default: return 0;
            }
        }

        /// <summary>
        /// Reads a public MessageId property by reflection; a type without one yields an empty key.
        /// </summary>
        private string GetMessageKey<T>(T message) where T : class
        {
            if (message == null)
            {
                return null;
            }
            
            var returnString = "";
            var prop = message.GetType().GetProperty("MessageId");
            if (prop != null)
            {
                returnString = Convert.ToString(prop.GetValue(message));
            }

            return returnString;
        }

        public async Task<RabbitMessageProcessingResult> CallDelay<T>(T message, CancellationToken cancellationToken) where T : class
        {
            var result = RabbitMessageProcessingResult.ReSimple;
            var messageKey = GetMessageKey(message);

            if (string.IsNullOrEmpty(messageKey))
            {
                Logger.Instance.Info("RabbitSession CallDelay messageKey is null or empty");
            }
            
            // An empty key gets a fresh first-attempt entry every time, so such messages always
            // wait 5 s and return ReSimple.
            var messageFromSession = _cacheManager.Get(messageKey);
            
            // From the default entry this traces 5 s, 60 s, 300 s, then 0 s: ReSimple three times,
            // Ack on the fourth call. Cancellation throws here, leaving the count unchanged.
            await Task.Delay(messageFromSession.DelaySecond * 1000, cancellationToken);

            if (messageFromSession.CountAttempt == 4)
            {
                result = RabbitMessageProcessingResult.Ack;
                _cacheManager.Remove(messageKey);
            }
            else
            {
                messageFromSession.CountAttempt++;
                messageFromSession.DelaySecond = GetDelaySeconds(messageFromSession.CountAttempt);
                _cacheManager.AddOrUpdate(messageKey, messageFromSession);
            }

            return result;
        }

        public RabbitMessageProcessingResult GetSuccess<T>(T message) where T : class
        {
            var result = RabbitMessageProcessingResult.Ack;
            
            var messageKey = GetMessageKey(message);
            if (string.IsNullOrEmpty(messageKey))
            {
                Logger.Instance.Info("RabbitSession GetSuccess messageKey is null or empty");
            }

            // Clearing the entry makes a later failure of this message restart at the 5 s first
            // attempt.
            _cacheManager.Remove(messageKey);            
            return result;
        }
    }
}
