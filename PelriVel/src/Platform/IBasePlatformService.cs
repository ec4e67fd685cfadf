/*
 * Fetches the platform's HTTP time as an HttpResponse.
 */
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface IBasePlatformService
    {
        Task<HttpResponse> GetPlatformHttpTime();
    }
}
