using System;

namespace PelriVel.CustomCms
{
    /// <summary>
    /// These settings carry no defaults or range checks of their own.
    /// </summary>
    public class CustomCmsClientConfig
    {
        public TimeSpan RequestTimeout { get; set; }

        public int SendResponsesMaxAttemptCount { get; set; }

        public TimeSpan SendResponsesRetryInterval { get; set; }
    }
}
