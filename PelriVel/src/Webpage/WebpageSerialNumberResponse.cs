/*
 * Immutable response holding a device serial number and a device type string.
 */
namespace PelriVel.Webpage
{
    public class WebpageSerialNumberResponse
    {
        public WebpageSerialNumberResponse(string deviceSN, string deviceType)
        {
            this.DeviceSN = deviceSN;
            this.DeviceType = deviceType;
        }
        
        public string DeviceSN { get; }

        public string DeviceType { get; }
    }
}
