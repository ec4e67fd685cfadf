/*
 * Immutable LinuxFileWatcher settings: the idle poll interval, the faster poll interval after a
 * change, and how long after the last change that faster rate lasts.
 */
using System;

#nullable enable
namespace Box
{
	public sealed class LinuxFileWatcherConfig
	{
		public TimeSpan ColdUpdateTimeSpan { get; }
		public TimeSpan HotUpdateTimeSpan { get; }
		public TimeSpan HotModeTimeout { get; }

		public LinuxFileWatcherConfig(TimeSpan coldUpdateTimeSpan, TimeSpan hotUpdateTimeSpan, TimeSpan hotModeTimeout)
		{
			ColdUpdateTimeSpan = coldUpdateTimeSpan;
			HotUpdateTimeSpan = hotUpdateTimeSpan;
			HotModeTimeout = hotModeTimeout;
		}
	}
}
