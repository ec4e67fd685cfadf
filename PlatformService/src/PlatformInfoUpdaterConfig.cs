/*
 * Retry settings for the platform info updater. Range attributes declare RetryDelay between one
 * second and one hour and MaxRetryCount as zero or more.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace PlatformService
{
    public class PlatformInfoUpdaterConfig
    {
        [Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
        public TimeSpan RetryDelay { get; private set; }

        /// <summary>
        /// Zero still means one request, because callers loop MaxRetryCount + 1 times.
        /// </summary>
        [Range(0, int.MaxValue)]
        public int MaxRetryCount { get; private set; }

        public PlatformInfoUpdaterConfig()
        {
        }

        public PlatformInfoUpdaterConfig(TimeSpan retryDelay, int maxRetryCount)
        {
            RetryDelay = retryDelay;
            MaxRetryCount = maxRetryCount;
        }
    }
}
