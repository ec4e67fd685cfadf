namespace PelriVel.Wifi
{
    /// <summary>
    /// Answers whether the named network interface is working.
    /// </summary>
    public interface IInterfaceStatsProvider
    {
        bool IsInterfaceWorking(string interfaceName);
    }
}
