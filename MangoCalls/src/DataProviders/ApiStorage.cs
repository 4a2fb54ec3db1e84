namespace MangoCalls.DataProviders
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// In-memory store of items received from a provider's API, kept in the order they arrived
    /// together with the time each was added.
    /// </summary>
    public class ApiStorage<T>
    {
        private readonly object _lock = new object();
        private readonly List<KeyValuePair<DateTime, T>> _items = new List<KeyValuePair<DateTime, T>>();

        public void Add(T item)
        {
            lock (_lock)
            {
                _items.Add(new KeyValuePair<DateTime, T>(DateTime.Now, item));
            }
        }

        /// <summary>
        /// Drops the items added before the given time. Items are in arrival order, so only the
        /// leading run is looked at and cut off in one step.
        /// </summary>
        public void RemoveOldFast(DateTime time)
        {
            lock (_lock)
            {
                var count = 0;
                while (count < _items.Count && _items[count].Key < time)
                    count++;

                _items.RemoveRange(0, count);
            }
        }
    }
}
