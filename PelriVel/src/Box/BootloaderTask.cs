namespace PelriVel.Box
{
    /// <summary>
    /// One queued bootloader write: the device and the bootloader file.
    /// </summary>
    public sealed class BootloaderTask
    {
        public string DeviceSerialNumber { get; }

        public string BootloaderPath { get; }

        public BootloaderTask(string deviceSerialNumber, string bootloaderPath)
        {
            DeviceSerialNumber = deviceSerialNumber;
            BootloaderPath = bootloaderPath;
        }
    }
}
