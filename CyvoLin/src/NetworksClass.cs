using Newtonsoft.Json;

namespace CyvoLin
{
    /// <summary>
    /// Wi-Fi networks passed between the CRM service and the wall's devices.
    /// </summary>
    public class NetworksConfigClass
    {
        public struct StructNetwork
        {
            public string Ssid;
            public string Password;
            public string WifiType;
        }

        public StructNetwork[] NetworksINFO;
    }

    public class NetworksClass
    {
        public NetworksConfigClass NetworksConfig = new NetworksConfigClass();

        /// <summary>
        /// Public field names become the JSON property names, so renaming Ssid, Password or
        /// WifiType changes what the CRM service receives.
        /// </summary>
        public string GetJSON_String(NetworksConfigClass Config)
        {
            return JsonConvert.SerializeObject(Config);
        }

        public NetworksConfigClass GetJSON_Object(string Json)
        {
            return JsonConvert.DeserializeObject<NetworksConfigClass>(Json);
        }
    }
}
