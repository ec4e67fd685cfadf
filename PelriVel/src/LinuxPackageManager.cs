/*
 * Lists installed Debian packages by running dpkg -l, optionally restricted to the welneren*
 * pattern, and parsing its text table. Only rows starting with ii are kept. Each row is split on
 * spaces into name, version and architecture, and the architecture suffix is removed from the
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelriVel
{
    public class LinuxPackageManager : IPackageManager
    {
        public ITerminal Terminal { get; }
        public LinuxPackageManager(ITerminal terminal)
        {
            Terminal = terminal;
        }

        public IEnumerable<IPackageInfo> GetInstalledPackages(bool welnerenPackagesOnly)
        {
            var installedPackagesCommand = welnerenPackagesOnly ? "dpkg -l \"welneren*\"" : "dpkg -l";

            // The command runs when this method is called, but the lines are parsed only as the
            // result is enumerated.
            return Terminal.Execute(installedPackagesCommand)
                .Output
                .Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries)
                .Where(s => s.StartsWith("ii", StringComparison.Ordinal))
                .Select(p => p.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries))
                .Select(parts => GetPackageInfo(parts[1], parts[2], parts[3])); // parts[1] - package name, [2] - version, [3] - architecture
        }

        private IPackageInfo GetPackageInfo(string name, string version, string architecture)
        {
            // Example: name libc6:amd64 with architecture amd64 becomes libc6. Names without the
            // suffix are kept as they are.
            var toTrim = ":" + architecture;
            if (name.EndsWith(toTrim, StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - toTrim.Length);
            }

            return new DefaultPackageInfo(name, version);
        }
    }
}
