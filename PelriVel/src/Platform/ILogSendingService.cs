/*
 * Sends batches of platform log records or analytic reports, and each call returns an
 * HttpResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface ILogSendingService
    {
        Task<HttpResponse> SendLogs(IReadOnlyList<PlatformLogRecord> logs);

        Task<HttpResponse> SendAnalytic(IReadOnlyList<PlatformAnalyticReport> logs);
    }
}
