/*
 * Holds the interval at which the cache clean-up service runs, validated to lie between one second
 * and 24 hours.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DorreNex
{
    public class CacheServiceConfig
    {
        [Range(typeof(TimeSpan), "00:00:01", "24:00:00")]
        public TimeSpan CleanUpInterval { get; private set; }

        public CacheServiceConfig() { }

        public CacheServiceConfig(TimeSpan cleanUpInterval)
        {
            CleanUpInterval = cleanUpInterval;
        }
    }
}
