/*
 * Settings for login timeouts, with validation ranges declared as data annotations: at least one
 * free login, start and maximum timeouts between one second and ten minutes, and a step between
 * one second and one minute.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PelriVel.Webpage
{
    public class LoginTimeoutProviderConfig
    {
        [Range(1, int.MaxValue)]
        public int FreeLoginCount { get; private set; }

        [Range(typeof(TimeSpan), "00:00:01", "00:10:00")]
        public TimeSpan StartLoginTimeout { get; private set; }
        
        [Range(typeof(TimeSpan), "00:00:01", "00:10:00")]
        public TimeSpan MaxLoginTimeout { get; private set; }

        [Range(typeof(TimeSpan), "00:00:01", "00:01:00")]
        public TimeSpan LoginTimeoutStep { get; private set; }

        public LoginTimeoutProviderConfig(
            int freeLoginCount,
            TimeSpan startLoginTimeout,
            TimeSpan maxLoginTimeout,
            TimeSpan loginTimeoutStep)
        {
            FreeLoginCount = freeLoginCount;
            StartLoginTimeout = startLoginTimeout;
            MaxLoginTimeout = maxLoginTimeout;
            LoginTimeoutStep = loginTimeoutStep;
        }

        /// <summary>
        /// This constructor leaves every value at zero, below all declared minimums, so such an
        /// instance only passes validation once its values have been set.
        /// </summary>
        public LoginTimeoutProviderConfig()
        {
        }
    }
}
