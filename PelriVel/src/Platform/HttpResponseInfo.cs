/*
 * Immutable record of one HTTP response: when it happened, whether the platform was reachable, and
 * the status code returned.
 */
using System;
using System.Net;

namespace PelriVel.Platform
{
    public class HttpResponseInfo
    {
        public HttpResponseInfo(DateTimeOffset time, bool platformAccessible, HttpStatusCode statusCode)
        {
            Time = time;
            PlatformAccessible = platformAccessible;
            StatusCode = statusCode;
        }

        public DateTimeOffset Time { get; }

        public bool PlatformAccessible { get; }

        public HttpStatusCode StatusCode { get; }
    }
}
