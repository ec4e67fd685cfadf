/*
 * Fetches the platform schedule scheme wrapped in an HttpResponse.
 */
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface IScheduleProvider
    {
        Task<HttpResponse<PlatformScheduleScheme>> GetSchedule();
    }
}
