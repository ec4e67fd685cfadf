using System;
using System.ComponentModel.DataAnnotations;

namespace PlatformService
{
    /// <summary>
    /// EndPoint is settable, since the distro config may replace it after loading.
    /// </summary>
    public class PlatformServiceConfig
    {
        /// <summary>
        /// Validation fails when no endpoint is given.
        /// </summary>
        [Required]
        public string EndPoint { get; set; }

        /// <summary>
        /// Validation rejects a timeout under one second or over one hour; ChunkDownloadTimeout
        /// below has the same range.
        /// </summary>
        [Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
        public TimeSpan RequestTimeout { get; private set; }

        [Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
        public TimeSpan ChunkDownloadTimeout { get; private set; }

        public PlatformServiceConfig()
        {
        }

        public PlatformServiceConfig(string endPoint, TimeSpan requestTimeout, TimeSpan chunkDownloadTimeout)
        {
            EndPoint = endPoint;
            RequestTimeout = requestTimeout;
            ChunkDownloadTimeout = chunkDownloadTimeout;
        }
    }
}
