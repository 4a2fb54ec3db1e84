/*
 * Process-wide store of contract info, keyed by a long id, where each entry records when it was
 * added. Locker is a shared object that callers can lock around Items, since Dictionary itself is
 * not thread-safe.
 */
using System;
using System.Collections.Generic;

using static RennoLio.Dogovor;

namespace DRADELIN.Common.Contracts
{
    public class CacheItem
    {
        public DateTime AddingTime { get; set; }
        public DogovorInfo Contract { get; set; }
    }

    public class GlobalContractsCashe
    {
        public GlobalContractsCashe() { }
        public static object Locker { get; set; } = new object();
        public static Dictionary<long, CacheItem> Items { get; set; } = new Dictionary<long, CacheItem>();
    }
}
