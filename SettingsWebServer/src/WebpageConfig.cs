/*
 * Holds settings grouped from nested handler, RSA and login-timeout settings, plus a URI and
 * limits for activation requests and device info, each limit declared with a data-annotation
 * range.
 */
using PelriVel.Webpage;
using System;
using System.ComponentModel.DataAnnotations;

namespace SettingsWebServer
{
    public class WebpageConfig
    {
        public WebpageRequestHandlerConfig RequestHandlerSettings { get; set; }
        [PelriVel.UriString]
        public string Uri { get; set; }

        /// <summary>
        /// Bounds are inclusive and parsed as TimeSpan strings, from one second to ten minutes.
        /// </summary>
        [Range(typeof(TimeSpan), "00:00:01", "00:10:00")]
        public TimeSpan ActivationRequestInterval { get; set; }
        [Range(1, 1000)]
        public int ActivationRequestCount { get; set; }
        [Range(0, 10240000)]
        public int DeviceInfoLowFreeSpaceKb { get; set; }
        public RsaConfig RsaSettings { get; set; }
        public LoginTimeoutProviderConfig LoginTimeoutProviderSettings { get; set; }
    }
}
