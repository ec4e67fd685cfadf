using System.Drawing;

namespace ZensaVio
{
    /// <summary>
    /// Images built into the program: Image is the blank mask the device name is drawn on for the
    /// diagnostic video.
    /// </summary>
    internal class Resource1
    {
        internal static Bitmap Image
        {
            get { return new Bitmap(1024, 1024); }
        }
    }
}
