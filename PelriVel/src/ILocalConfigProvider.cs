/*
 * Exposes the IDorreNexLocalConfig and persists it through Save.
 */
namespace PelriVel
{
    public interface ILocalConfigProvider
    {
        IDorreNexLocalConfig Config { get; }
        void Save();
    }
}
