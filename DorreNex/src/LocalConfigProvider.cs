/*
 * Pairs a mutable local config with the file path it is saved to, so Save writes the current
 * in-memory state to that path.
 */
using PelriVel;

namespace DorreNex
{
    public class LocalConfigProvider : ILocalConfigProvider
    {
        public IDorreNexLocalConfig Config { get; }
        public string Path { get; }

        public LocalConfigProvider(IDorreNexLocalConfig config, string path)
        {
            Config = config;
            Path = path;
        }

        public void Save() => Config.SaveToFile(Path);
    }
}
