using System;
using System.IO;
using System.IO.Abstractions;

namespace PelriVel
{
    public class WindowsSpaceCleaner : SpaceCleaner
    {
        public WindowsSpaceCleaner(IFileSystem fileSystem, ICache cache, SpaceCleanerConfig config) 
            : base(fileSystem, cache, config) { }

        public override SpaceInfo GetSpaceInfo()
        {
            var fullPath = Path.GetFullPath(DestinationPath);
            var root = Path.GetPathRoot(fullPath);
            var drive = new DriveInfo(root);
            // Both values are truncated to KB and capped at int.MaxValue; the second is the total
            // size of the drive.
            return new SpaceInfo((int) Math.Min(drive.AvailableFreeSpace / 1024, int.MaxValue), (int) Math.Min(drive.TotalSize / 1024, int.MaxValue));
        }
    }
}
