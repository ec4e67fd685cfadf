/*
 * Power modes as the web manager names them. With no explicit numbers, Schedule is 0, Manual is 1
 * and AutoTurnOn is 2.
 */
using System.Runtime.Serialization;

namespace PelriVel.Webpage.Schedule
{
    public enum WebmanagerPowerMode
    {
        /// <summary>
        /// Schedule is written as "on", not "schedule".
        /// </summary>
        [EnumMember(Value = "on")] Schedule,
        [EnumMember(Value = "manual")] Manual,
        [EnumMember(Value = "auto")] AutoTurnOn
    }
}
