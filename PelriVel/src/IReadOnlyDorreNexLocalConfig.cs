/*
 * Read-only local configuration. It combines the pin code, email and device id providers with an
 * app token, mode and screen command times, update ids and custom CMS settings.
 */
using PelriVel.CustomCms;
using PelriVel.Webpage;

namespace PelriVel
{
    public interface IReadOnlyDorreNexLocalConfig : IPinCodeProvider, IEmailProvider, IDeviceIdProvider
    {
        string AppToken { get; }

        long ModeCmdTime { get; }

        long ScreenCmdTime { get; }

        string LastUpdateId { get; }

        string CurrentUpdateId { get; }

        CustomCmsClientLocalConfig CustomCmsConfig { get; }
    }
}
