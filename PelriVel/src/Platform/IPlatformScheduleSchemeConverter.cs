/*
 * Converts a platform schedule scheme into a power-management ScheduleScheme.
 */
using PelriVel.PowerManagement;

namespace PelriVel.Platform
{
    public interface IPlatformScheduleSchemeConverter
    {
        ScheduleScheme Convert(PlatformScheduleScheme scheduleScheme);
    }
}
