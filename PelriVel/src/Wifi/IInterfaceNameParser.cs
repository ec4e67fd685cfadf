namespace PelriVel.Wifi
{
    /// <summary>
    /// Resolves an interface name from a pattern string.
    /// </summary>
    public interface IInterfaceNameParser
    {
        string GetInterfaceName(string pattern);
    }
}
