/*
 * Says whether schedule times are in UTC or in the local time zone.
 */
namespace PelriVel.PowerManagement
{
    public enum ScheduleTimeZone
    {
        UTC,

        Local
    }
}
