/*
 * Supplies device information for the webpage: info fields per child device, the device info
 * model, master-box key-value pairs and the serial number.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.Webpage
{
    public interface IInfoTableProvider
    {
        IReadOnlyList<WallDeviceInfoField> GetChildDeviceInfoTable(WallChildDeviceStatus deviceStatus);
        Task<DeviceInfoModel> GetDeviceInfoModel();
        IReadOnlyDictionary<string, string> GetMasterBoxInfo();
        string GetSerialNumber();
    }
}
