/*
 * Mutable local settings: email, app token, device ID, webpage code, two long command times, last
 * and current update IDs and the custom CMS config. SaveToFile writes them to a given path.
 */
using PelriVel.CustomCms;

namespace PelriVel
{
    public interface IDorreNexLocalConfig
    {
        string Email { get; set; }
        string AppToken { get; set; }
        string DeviceId { get; set; }
        string WebpageCode { get; set; }
        long ModeCmdTime { get; set; }
        long ScreenCmdTime { get; set; }
        string LastUpdateId { get; set; }
        string CurrentUpdateId { get; set; }

        CustomCmsClientLocalConfig CustomCmsConfig { get; set; }
        void SaveToFile(string path);
    }
}
