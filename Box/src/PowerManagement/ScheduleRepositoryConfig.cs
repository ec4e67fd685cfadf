/*
 * Holds the schedule file path, marked NonEmptyString; the parameterless constructor leaves it
 * unset.
 */
using PelriVel;

namespace Box.PowerManagement
{
	public class ScheduleRepositoryConfig
	{
		[NonEmptyString]
		public string ScheduleFilename { get; private set; }

		public ScheduleRepositoryConfig()
		{
		}

		public ScheduleRepositoryConfig(string scheduleFilename)
		{
			ScheduleFilename = scheduleFilename;
		}
	}
}
