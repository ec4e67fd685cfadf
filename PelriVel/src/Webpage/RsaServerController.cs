/*
 * Status enums: outcomes of adding a Wi-Fi network, and the state of a child device.
 */
using System.Runtime.Serialization;

namespace PelriVel.Webpage
{
    public enum AddNetworkStatus
    {
        EmptyName,
        TooLongName,
        IncorrectName,
        EmptyPassword,
        TooShortWpa2Password,
        IncorrectWepPassword,
        IncorrectEapSettings,
        AddNetwork,
        UpdateNetwork
    }
                
    /// <summary>
    /// Serializers that honour EnumMember write these camel-case strings instead of the member
    /// names.
    /// </summary>
    public enum ChildDeviceStatus
    {
        [EnumMember(Value = "deviceTurnedOff")]
        DeviceTurnedOff,
        [EnumMember(Value = "deviceTurnedOn")]
        DeviceTurnedOn,
        [EnumMember(Value = "noConnection")]
        NoConnection,
        [EnumMember(Value = "error")]
        Error
    }
}
