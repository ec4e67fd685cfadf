/*
 * Exposes the custom CMS section of a local config and writes the whole config back to the path
 * given at construction.
 */
using PelriVel;
using PelriVel.CustomCms;

namespace DorreNex
{
    public class CustomCmsConfigProvider : ICustomCmsConfigProvider
	{
		public CustomCmsConfigProvider(IDorreNexLocalConfig config, string path)
		{
			Config = config;
			Path = path;
		}

		public IDorreNexLocalConfig Config { get; }
		public string Path { get; }

		public CustomCmsClientLocalConfig CustomCmsConfig => Config.CustomCmsConfig;

		public void Save()
		{
			Config.SaveToFile(Path);
		}
	}
}
