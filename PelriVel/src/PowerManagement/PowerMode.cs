/*
 * Power modes with their wire names; Schedule serializes as "on", Manual as "manual" and
 * AutoTurnOn as "auto".
 */
using System.Runtime.Serialization;

namespace PelriVel.PowerManagement
{
    public enum PowerMode
    {
        [EnumMember(Value = "on")]
        Schedule,

        [EnumMember(Value = "manual")]
        Manual,

        [EnumMember(Value = "auto")]
        AutoTurnOn
    }
}
