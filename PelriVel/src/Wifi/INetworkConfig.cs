/*
 * One saved wireless network: SSID, password, security type and hidden flag, plus serialization to
 * text.
 */
namespace PelriVel.Wifi
{
    public interface INetworkConfig
    {
        string Ssid { get; }
        string Password { get; }
        WifiSecurityType SecurityType { get; }
        bool Hidden { get; }

        /// <summary>
        /// The caller chooses whether the output enables Wi-Fi N mode, so one config can produce
        /// either form.
        /// </summary>
        string Serialize(bool enableWifiNMode);
    }

    public enum WifiSecurityType
    {
        None,
        Wep,
        Wpa2,
        Eap
    }

    public enum WifiEapMethod
    {
        Peap,
        Tls,
        TunneledTls,
        Pwd
    }
}
