namespace CyvoLin
{
    /// <summary>
    /// Names of the registration files in the settings folder (device name and platform token);
    /// the distro config may rename them.
    /// </summary>
    public static class Config
    {
        public static string NameDev = "serial";
        public static string TokenFile = "token";
    }
}
