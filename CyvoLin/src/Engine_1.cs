namespace CyvoLin
{
    /// <summary>
    /// The engine's set speed and the deviation from it that counts as an error, in rpm.
    /// </summary>
    public static class Engine_1
    {
        public static int RPM = 670;
        public static int deviation = 100;
    }
}
