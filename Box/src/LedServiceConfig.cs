/*
 * Settings for the LED service. The Range attributes keep the iteration interval between 1 second
 * and 10 minutes and each pulse on or off interval between 100 milliseconds and 1 minute;
 * NonEmptyString marks the four LED file names.
 */
using PelriVel;
using PelriVel.Box;
using System;
using System.ComponentModel.DataAnnotations;

#nullable enable
namespace Box
{
    public class LedServiceConfig
    {
        [Range(typeof(TimeSpan), "00:00:01", "00:10:00")]
        public TimeSpan IterationInterval { get; set; }

        [Range(typeof(TimeSpan), "00:00:00.100", "00:01:00")]
        public TimeSpan LedPulseOnInterval { get; set; }

        [Range(typeof(TimeSpan), "00:00:00.100", "00:01:00")]
        public TimeSpan LedPulseOffInterval { get; set; }

        [NonEmptyString]
        public string? NetworkLedFilename { get; set; }

        [NonEmptyString]
        public string? InternetLedFilename { get; set; }

        [NonEmptyString]
        public string? PlatformLedFilename { get; set; }

        [NonEmptyString]
        public string? ErrorLedFilename { get; set; }
    }
}
