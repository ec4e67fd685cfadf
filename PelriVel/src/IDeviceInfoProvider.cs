/*
 * Supplies device ID, package version, hidden-network support, serial number and activation
 * status, returns an IDeviceInfo, and refreshes activation info asynchronously.
 */
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel
{
    public interface IDeviceInfoProvider : IInitializable, ISerialNumberProvider, IActivationStatusProvider
    {
        string DeviceId { get; }
        string CrmPackageVersion { get; }
        bool HiddenNetworksAvailable { get; }
        IDeviceInfo GetDeviceInfo();
        Task UpdateActivationInfo();
    }
}
