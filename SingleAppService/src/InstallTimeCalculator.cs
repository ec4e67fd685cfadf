/*
 * Estimates how long installing a set of packages takes by summing per-package times from a config
 * map, plus a default time for every package.
 */
using System;
using System.Collections.Generic;
using PelriVel;

namespace SingleAppService
{
    public class InstallTimeCalculator : IInstallTimeCalculator
    {
        private readonly Dictionary<string, TimeSpan> _installTimeMap;
        private readonly TimeSpan _defaultInstallTime;

        public InstallTimeCalculator(InstallTimeConfig installTimeConfig)
        {
            // The map is copied, so later changes to the config's dictionary don't affect
            // estimates. The copy uses the default string comparer, so keys match
            // case-sensitively.
            _installTimeMap = new Dictionary<string, TimeSpan>(installTimeConfig.InstallTimeMap);
            _defaultInstallTime = installTimeConfig.DefaultInstallTime;
        }

        /// <summary>
        /// For example, package A (mapped to 2 min) and package B (unmapped) with a 30 s default
        /// give 2:00 + 0:30 + 0:30 = 3:00. An empty list gives zero, and a repeated name is counted
        /// each time it appears.
        /// </summary>
        public TimeSpan GetExpectedInstallTime(IEnumerable<string> packageNames)
        {
            TimeSpan expectedTime = TimeSpan.Zero;
            foreach (var name in packageNames)
            {
                if (_installTimeMap.TryGetValue(name, out TimeSpan expectedInstallTime))
                {
                    expectedTime += expectedInstallTime;
                }

                // Always add default install time to emulate md5 cache check work
                expectedTime += _defaultInstallTime;
            }

            return expectedTime;
        }
    }

    public sealed class InstallTimeConfig
    {
        public Dictionary<string, TimeSpan> InstallTimeMap { get; private set; }
        public TimeSpan DefaultInstallTime { get; private set; }
    }
}
