namespace Box
{
    public class BootloaderManagerConfig
    {
        /// <summary>
        /// The distro config may replace the file path after the config is read.
        /// </summary>
        public string BootloaderFilePath { get; set; }

        public string BootloaderPackageName { get; set; }
    }
}
