/*
 * Converts schedules both ways between the web page form and the PowerManagement ScheduleScheme.
 */
using PelriVel.PowerManagement;

namespace PelriVel.Webpage.Schedule
{
    public interface IWebpageScheduleSchemeConverter
    {
        ScheduleScheme Convert(WebpageScheduleScheme scheduleScheme);

        WebpageScheduleScheme ConvertBack(ScheduleScheme scheduleScheme);
    }
}
