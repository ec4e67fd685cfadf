/*
 * Identifies a package by its name and version strings.
 */
namespace PelriVel
{
    public interface IPackageInfo
    {
        string Name { get; }

        string Version { get; }        
    }
}
