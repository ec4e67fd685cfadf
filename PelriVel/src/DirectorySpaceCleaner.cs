/*
 * A cleaner that treats a fixed KB quota as its disk. Free space is the quota minus the summed
 * sizes of all files under DestinationPath, searched recursively. No cache is used.
 */
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace PelriVel
{
    public class DirectorySpaceCleaner : SpaceCleaner
    {
        public int MaxDirectorySizeKb { get; }

        public DirectorySpaceCleaner(int maxDirectorySizeKb, IFileSystem fileSystem, SpaceCleanerConfig config)
            : base(fileSystem, null, config)
        {
            MaxDirectorySizeKb = maxDirectorySizeKb;
        }

        public override SpaceInfo GetSpaceInfo()
        {
            var directoryUsedSizeKb = FileSystem.Directory.GetFiles(DestinationPath, "*", SearchOption.AllDirectories)
                .Sum(f => (int) (FileSystem.FileInfo.FromFileName(f).Length / 1024));
            var freeDiskKb = MaxDirectorySizeKb - directoryUsedSizeKb;
            // Usage above the quota is reported as 0 free rather than a negative number.
            return new SpaceInfo(System.Math.Max(freeDiskKb, 0), MaxDirectorySizeKb);
        }
    }
}
