/*
 * Expands a schedule scheme into a read-only schedule; days defaults to 14.
 */
namespace PelriVel.PowerManagement
{
    public interface IScheduleGenerator
    {
        IReadOnlySchedule Generate(ScheduleScheme scheduleScheme, int days = 14);
    }
}
