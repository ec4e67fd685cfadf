/*
 * Reads power for one device serial number and sets it asynchronously for a list of serials, which
 * defaults to null; LastPowerAction exposes a PowerAction.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel.PowerManagement;

namespace PelriVel.Box
{
    public interface IDevicePowerManager
    {
        bool GetDevicePower(string deviceSerialNumber);

        Task SetDevicePower(
            bool isPowerOn,
            IEnumerable<string> deviceSerialNumbers = null);

        PowerAction LastPowerAction { get; }
    }
}
