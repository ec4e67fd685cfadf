/*
 * Webpage handlers for power mode, schedule, current time, time zone and time sync. Each takes a
 * WebRequest and returns Task<WebResponse>, like IWebRequestHandler.HandleRequest.
 */
using System.Threading.Tasks;
using PelriVel.WebServer;

namespace PelriVel.Webpage
{
    public interface IScheduleWebpageController
    {
        Task<WebResponse> GetPowerMode(WebRequest request);
        Task<WebResponse> SetPowerMode(WebRequest request);

        Task<WebResponse> SetSchedule(WebRequest request);

        Task<WebResponse> GetCurrentTime(WebRequest request);

        Task<WebResponse> SetTimeZone(WebRequest request);

        Task<WebResponse> SyncTime(WebRequest request);
    }
}
