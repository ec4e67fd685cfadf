using PelriVel;

namespace DorreNex
{
    /// <summary>
    /// The service's top-level settings, for readers that must not change them.
    /// </summary>
    public interface IReadOnlyDorreNexConfig
    {
        DeviceType DeviceType { get; }
        string ReleaseVersion { get; }
        string Selrinex4LogPath { get; }
        bool UseFakeCore { get; }
    }
}
