/*
 * Settings for a space cleaner: the folder to watch and the minimum free space in KB. Validation
 * limits that minimum to the range 0 through 10240000.
 */
using System.ComponentModel.DataAnnotations;

namespace PelriVel
{
    public class SpaceCleanerConfig
    {
        [Range(0, 10240000)]
        public int MinAvailableDiskFreeSpaceKb { get; private set; }

        public string MediaPath { get; set; }

        public SpaceCleanerConfig() {}
        public SpaceCleanerConfig(int minAvailableDiskFreeSpaceKb, string mediaPath)
        {
            MinAvailableDiskFreeSpaceKb = minAvailableDiskFreeSpaceKb;
            MediaPath = mediaPath;
        }
    }
}
