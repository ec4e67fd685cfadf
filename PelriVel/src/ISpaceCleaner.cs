/*
 * Manages free space under a destination path with a minimum in KB. It reports space info, checks
 * or performs clean-up given a file blacklist and extra KB, and tests whether that extra space is
 * free.
 */
using System.Collections.Generic;

namespace PelriVel
{
    public interface ISpaceCleaner
    {
        string DestinationPath { get; }

        int MinAvailableSpaceKb { get; }

        SpaceInfo GetSpaceInfo();

        bool CleanUp(
            IReadOnlyCollection<string> fileBlacklist,
            int extraSpaceKb);

        CleanupPossibilityResult IsCleanUpPossible(
            IReadOnlyCollection<string> fileBlacklist,
            int extraSpaceKb);

        bool IsEnoughFreeSpace(int extraSpaceKb);
    }
}
