/*
 * Weekday enum for web page schedules. Its numbers follow System.DayOfWeek, Sunday 0 through
 * Saturday 6, and each day serializes as a three-letter lowercase code.
 */
using System.Runtime.Serialization;

namespace PelriVel.Webpage.Schedule
{
    /// <summary>
    /// Code in this namespace that writes plain DayOfWeek gets this type, not System.DayOfWeek.
    /// </summary>
    public enum DayOfWeek
    {
        [EnumMember(Value = "sun")] Sunday = 0,
        [EnumMember(Value = "mon")] Monday = 1,
        [EnumMember(Value = "tue")] Tuesday = 2,
        [EnumMember(Value = "wed")] Wednesday = 3,
        [EnumMember(Value = "thu")] Thursday = 4,
        [EnumMember(Value = "fri")] Friday = 5,
        [EnumMember(Value = "sat")] Saturday = 6,
    }
}
