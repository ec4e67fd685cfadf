/*
 * Holds the web page paths the server serves. Pages that differ by device type use a WebpageRoute
 * with a Solo path and a Box path, and pages shared by both device types are plain strings.
 */
using PelriVel;

namespace SettingsWebServer
{
    public static class ViewRoutes
    {
        /// <summary>
        /// The first argument is always the Solo page and the second the Box page.
        /// </summary>
        public static readonly WebpageRoute Index = new WebpageRoute("/index.html", "/mb-index.html");
        public static readonly WebpageRoute Player = new WebpageRoute("/solo/player.html", "/box/mb-player.html");
        public static readonly WebpageRoute Settings = new WebpageRoute("/solo/qsetup1.html", "/box/mb-settings.html");
        public static readonly WebpageRoute Networks = new WebpageRoute("/solo/qsetup2.html", "/box/mb-devices-networks.html");
        public static readonly WebpageRoute Activation = new WebpageRoute("/solo/qsetup3.html", "/box/mb-activation.html");
        public static readonly WebpageRoute ServiceMode = new WebpageRoute("/solo/service-mode.html", "/box/mb-service-mode.html");

        /// <summary>
        /// These routes have no device-specific variant and are the same for Solo and Box.
        /// </summary>
        public static readonly string PageNotFound = "/404.html";
        public static readonly string Login = "login.html";
        public static readonly string Pin = "/pin.html";
        public static readonly string BoxControls = "/box/mb-devices-controls.html";
    }

    public class WebpageRoute
    {
        public const string WebsiteViewPath = "";
        public string SoloRoute { get; }
        public string BoxRoute { get; }

        public WebpageRoute(string soloRoute, string boxRoute)
        {
            // A null path is replaced with WebsiteViewPath, so neither property is ever null.
            SoloRoute = soloRoute ?? WebsiteViewPath;
            BoxRoute = boxRoute ?? WebsiteViewPath;
        }
    }
}
