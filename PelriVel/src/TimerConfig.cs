/*
 * Timer settings: a tick file path that must be non-empty, and an update interval that validation
 * limits to between one second and one hour.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PelriVel
{
    public class TimerConfig
    {
        [NonEmptyString]
        public string TickFilePath { get; private set; }

        [Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
        public TimeSpan UpdateInterval { get; private set; }

        public TimerConfig() {}
        public TimerConfig(string tickFilePath, TimeSpan updateInterval)
        {
            TickFilePath = tickFilePath;
            UpdateInterval = updateInterval;
        }
    }
}
