/*
 * Chooses the page a browser is sent to after a successful login: the box index route when the
 * device type is Box, otherwise the solo index route.
 */
using PelriVel;
using PelriVel.Webpage;
using System;

namespace SettingsWebServer
{
    public class WebpageLoginLinkProvider : IWebpageLoginLinkProvider
    {
        public IDeviceTypeProvider DeviceTypeProvider { get; }

        public WebpageLoginLinkProvider(IDeviceTypeProvider deviceTypeProvider)
        {
            DeviceTypeProvider = deviceTypeProvider;
        }

        public string GetLoginSuccessLink()
        {
            return DeviceTypeProvider.DeviceType == DeviceType.Box
                ? ViewRoutes.Index.BoxRoute
                : ViewRoutes.Index.SoloRoute;
        }
    }
}
