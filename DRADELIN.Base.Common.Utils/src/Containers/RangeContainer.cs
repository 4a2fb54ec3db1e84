/*
 * Maps a key to the value of the first threshold at or above it, with MaxValue for keys past every
 * threshold.
 */
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Common.Utils.Containers
{
    public class RangeContainer<TKey, TValue>
    {
        public RangeContainer(TValue maxValue, params KeyValuePair<TKey, TValue>[] values)
        {
            MaxValue = maxValue;
            Values = values?.OrderBy(p => p.Key)?.ToList() ?? new List<KeyValuePair<TKey, TValue>>();
        }

        private TValue MaxValue { get; }

        private List<KeyValuePair<TKey, TValue>> Values { get; }

        public TValue Get(TKey key)
        {
            foreach (var min in Values)
            {
                // Thresholds are sorted ascending, so the first match is the tightest: with 10→a
                // and 20→b, key 15 returns b and key 25 falls to MaxValue.
                if (IsKeyLess(key, min.Key))
                {
                    return min.Value;
                }
            }
            return MaxValue;
        }

        public bool IsKeyLess(TKey left, TKey right)
        {
            return (dynamic)left <= (dynamic)right;
        }
    }
}
