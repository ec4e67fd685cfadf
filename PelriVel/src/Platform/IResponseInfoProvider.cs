/*
 * Reports the last response info and a nullable time of the last successful response.
 */
using System;

namespace PelriVel.Platform
{
    public interface IResponseInfoProvider
    {
        DateTimeOffset? LastSuccessfulResponseTime { get; }
        HttpResponseInfo LastResponseInfo { get; }
    }
}
