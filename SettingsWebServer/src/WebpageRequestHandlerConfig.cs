/*
 * Holds the auth token lifetime, declared valid from one second to two days inclusive.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SettingsWebServer
{
    public class WebpageRequestHandlerConfig
    {
        [Range(typeof(TimeSpan), "00:00:01", "2.00:00:00")]
        public TimeSpan AuthTokenLifetime { get; set; }
    }
}
