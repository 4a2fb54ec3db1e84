/*
 * A cache contract to store, fetch and remove typed objects by string key, with a removal time
 * given at store.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    public interface ICoreCacher
    {
        T CacheObject<T>(string key, T objectToCache, DateTime removeTime);
        T GetObject<T>(string key);
        T RemoveObject<T>(string key);
    }
}
