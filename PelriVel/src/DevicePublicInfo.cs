/*
 * Immutable record carrying a device's public status fields, compared by value across all eight
 * properties.
 */
using DeviceType = PelriVel.DeviceType;

namespace PelriVel
{
    public sealed record DevicePublicInfo(string Name, string DeviceId, bool IsActivated, bool HasInternetConnection, string CrmVersion, string UpdateTimeRemaining, DeviceType DeviceType,
        UpdateStatus UpdateStatus)
    {
    }
}
