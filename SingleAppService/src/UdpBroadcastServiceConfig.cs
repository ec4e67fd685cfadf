/*
 * Holds the UDP discovery ports. Json.NET fills it through the two-argument constructor, and the
 * setters stay private.
 */
using PelriVel;
using Newtonsoft.Json;

namespace SingleAppService
{
    public class UdpBroadcastServiceConfig
    {
        [Port]
        public int ListenPort { get; private set; }

        [Port]
        public int SendPort { get; private set; }

        public UdpBroadcastServiceConfig()
        {
        }

        /// <summary>
        /// Json.NET matches the `listenPort` and `sendPort` parameters to JSON properties by name.
        /// </summary>
        [JsonConstructor]
        public UdpBroadcastServiceConfig(int listenPort, int sendPort)
        {
            ListenPort = listenPort;
            SendPort = sendPort;
        }
    }
}
