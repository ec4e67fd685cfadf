namespace CyvoLin
{
    /// <summary>
    /// RS485 algorithm named by the distro config (RS485.className); 0 and 2 drive the bus with
    /// RS485_1, the others with RS485_2.
    /// </summary>
    public enum Algorithm485
    {
        DEFAULT = 0,
        MS = 1,
        BMW = 2,
        CES19 = 3,
        CES20 = 4,
        FLASH = 5,
    }
}
