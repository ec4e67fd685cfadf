/*
 * Morning or afternoon half of a 12-hour clock time, serialized as "am" or "pm".
 */
using System.Runtime.Serialization;

namespace PelriVel.Webpage.Schedule
{
    public enum DayPeriod
    {
        [EnumMember(Value = "am")] AM = 0,
        [EnumMember(Value = "pm")] PM = 1,
    }
}
