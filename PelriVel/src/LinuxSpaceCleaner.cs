/*
 * Measures free space for DestinationPath by running df and reading the last output line. The
 * third and fourth columns on that line are the used and available 1K blocks.
 */
using System;
using System.IO.Abstractions;
using System.Linq;

namespace PelriVel
{
    public class LinuxSpaceCleaner : SpaceCleaner
    {
        private readonly ITerminal _terminal;

        public LinuxSpaceCleaner(ITerminal terminal, ICache cache, SpaceCleanerConfig config)
            : base(new FileSystem(), cache, config)
        {
            _terminal = terminal;
        }

        public override SpaceInfo GetSpaceInfo()
        {
            string[] output =
                _terminal.Execute($"df {DestinationPath}").Output.Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
            var response = output.Last();

            var infoParts = response.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            var usedKb = long.Parse(infoParts[2]);
            var freeKb = long.Parse(infoParts[3]);
            // The total is used plus free, and both values are capped at int.MaxValue before
            // narrowing to int.
            return new SpaceInfo((int) Math.Min(freeKb, int.MaxValue), (int) Math.Min(freeKb + usedKb, int.MaxValue));
        }
    }
}
