/*
 * Immutable proxy settings: an automatic flag, a scheme, a server, a port and optional
 * credentials; the scheme is written as its enum member name.
 */
namespace PelriVel.Webpage
{
    using PelriVel.Wifi;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class WebpageProxySettings
    {
        public WebpageProxySettings(bool isAuto, ProxyScheme protocol, string server, int port, bool isAuth,
            string user, string pass)
        {
            this.IsAuto = isAuto;
            this.Protocol = protocol;
            this.Server = server;
            this.Port = port;
            this.IsAuth = isAuth;
            this.User = user;
            this.Pass = pass;
        }
        
        /// <summary>
        /// Shared default with automatic mode, the HTTP scheme, port 0 and no authentication; its
        /// strings are empty rather than null, so reading Server, User or Pass on this instance
        /// never yields null.
        /// </summary>
        public static readonly WebpageProxySettings Empty = new WebpageProxySettings(
            true,
            ProxyScheme.Http,
            string.Empty,
            0,
            false,
            string.Empty,
            string.Empty);
        
        public bool IsAuto { get; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ProxyScheme Protocol { get; }

        public string Server { get; }

        public int Port { get; }

        public bool IsAuth { get; }

        public string User { get; }

        public string Pass { get; }
    }
}
