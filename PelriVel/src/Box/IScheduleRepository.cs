/*
 * Saves and loads a ScheduleScheme, raises ScheduleSchemeChanged with the scheme, and supports
 * device reset through IResetable.
 */
using System;
using PelriVel.PowerManagement;

namespace PelriVel.Box
{
    public interface IScheduleRepository : IResetable
    {
        void SaveScheduleScheme(ScheduleScheme scheduleScheme);

        ScheduleScheme GetScheduleScheme();

        event EventHandler<ScheduleScheme> ScheduleSchemeChanged;
    }
}
