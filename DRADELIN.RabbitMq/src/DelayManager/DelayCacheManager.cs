/*
 * Stores retry state per message key in a dictionary, handing back a first-attempt default for
 * unknown keys.
 */
using System.Collections.Generic;

namespace DRADELIN.RabbitMq.DelayManager
{
    public class DelayCacheManager
    {
        public Dictionary<string, DelayCache> DelayCache { get; set; } = new Dictionary<string, DelayCache>();

        /// <summary>
        /// Returns the stored object itself, so a caller's changes reach the cache; a null, empty
        /// or unknown key gets a new attempt-1, 5-second entry that is not saved.
        /// </summary>
        public DelayCache Get(string key)
        {
            if (!string.IsNullOrEmpty(key) && DelayCache.ContainsKey(key))
            {
                return DelayCache[key];
            }
            else
            {
                return new DelayCache()
                {
                    CountAttempt = 1,
                    DelaySecond = 5
                };
            }
        }

        public void AddOrUpdate(string key, DelayCache value)
        {
            // Null or empty keys and null values are ignored rather than stored.
            if(string.IsNullOrEmpty(key) || value == null)
                return;

            if (!DelayCache.ContainsKey(key))
            {
                DelayCache.Add(key, value);
            }
            else
            {
                DelayCache[key] = value;
            }
        }

        public void Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;

            if(DelayCache.ContainsKey(key))
                DelayCache.Remove(key);
        }
    }
}
