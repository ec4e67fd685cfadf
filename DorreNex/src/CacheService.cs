/*
 * Runs as a periodic service that asks the injected cache to drop its old items once per
 * configured clean-up interval.
 */
using PelriVel;
using PelriVel.Services;
using System.Threading.Tasks;

namespace DorreNex
{
    public class CacheService : Service
    {
        public ICache Cache { get; }

        public CacheService(ICache cache, CacheServiceConfig config) : base(nameof(CacheService), config.CleanUpInterval)
        {
            Cache = cache;
        }

        /// <summary>
        /// The clean-up call is synchronous, so the method returns an already completed task.
        /// </summary>
        protected override Task RunMethod()
        {
            Logger.Debug("Clean up old cache items");
            Cache.CleanUpOldItems();
            return Task.CompletedTask;
        }
    }
}
