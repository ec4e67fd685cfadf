/*
 * Asynchronously supplies public device info. IAppServiceController extends this interface.
 */
using System.Threading.Tasks;

namespace PelriVel.SingleApp
{
    public interface IDevicePublicInfoProvider
    {
        Task<DevicePublicInfo> GetDevicePublicInfo();
    }
}
