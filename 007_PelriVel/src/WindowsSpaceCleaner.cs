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
            // Both values are truncated to KB; the second is total free bytes on the drive, not
            // drive size, so it can differ from available space under quotas.
            return new SpaceInfo((int) (drive.AvailableFreeSpace / 1024), (int) (drive.TotalFreeSpace / 1024));
        }
    }
}
