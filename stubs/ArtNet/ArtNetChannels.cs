// Stand-in for the ArtNet library's ArtNet.Crm (not served), written from its callers:
// the DMX channels the Box listens to (1-based, as lighting desks count them).
namespace ArtNet.Crm
{
    public static class ArtNetChannels
    {
        /// <summary>
        /// 0–127 turns the devices off, 128–255 on.
        /// </summary>
        public const int Power = 1;

        /// <summary>
        /// Picks one of the firmware brightness levels, spread evenly over 0–255.
        /// </summary>
        public const int Brightness = 2;

        /// <summary>
        /// The colour settings, one byte each.
        /// </summary>
        public const int Red = 3;
        public const int Green = 4;
        public const int Blue = 5;

        /// <summary>
        /// Value / 10: 0 none, 1 Play, 2 Pause, 3 Stop, 4 Next, 5 Previous; higher values do nothing.
        /// </summary>
        public const int PlayerCommand = 6;

        public static readonly int[] All = { Power, Brightness, Red, Green, Blue, PlayerCommand };
    }
}
