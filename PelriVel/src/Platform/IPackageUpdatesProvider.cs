/*
 * Fetches a list of DeviceUpdateTask asynchronously, wrapped in an HttpResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface IPackageUpdatesProvider
    {
        Task<HttpResponse<List<DeviceUpdateTask>>> GetPackageUpdates();
    }
}
