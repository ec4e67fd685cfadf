/*
 * Fans Clear and CleanUpOldItems out to every cache in the collection it was built with, in that
 * collection's enumeration order, so callers can treat many caches as one ICache.
 */
using System.Collections.Generic;

namespace PelriVel.Platform
{
    public class CacheAggregator : ICache
    {
        public IReadOnlyCollection<ICache> Caches { get; }

        public CacheAggregator(IReadOnlyCollection<ICache> caches)
        {
            Caches = caches;
        }

        public void Clear()
        {
            foreach (var cache in Caches)
            {
                cache.Clear();
            }
        }

        public void CleanUpOldItems()
        {
            foreach (var cache in Caches)
            {
                cache.CleanUpOldItems();
            }
        }
    }
}
