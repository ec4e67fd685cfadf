/*
 * Stores the per-device state (activation email, app token, device id, webpage code, command
 * times, update ids and custom CMS settings) in a YAML file. TryLoadFromFile logs any load failure
 * and returns a fresh config with default CMS settings instead.
 */
using System;
using PelriVel;
using PelriVel.CustomCms;
using PelriVel.Webpage;

namespace DorreNex
{
	public class DorreNexLocalConfig : IDorreNexLocalConfig, IReadOnlyDorreNexLocalConfig, IPinCodeProvider, IEmailProvider, IDeviceIdProvider
	{
		/// <summary>
		/// Covers only SaveToFile, so two saves never write the file at the same time.
		/// </summary>
		private readonly object _lockObject = new object();

		public string Email { get; set; }
		public string AppToken { get; set; }
		public string DeviceId { get; set; }
		public string WebpageCode { get; set; }
		public long ModeCmdTime { get; set; }
		public long ScreenCmdTime { get; set; }
		public string LastUpdateId { get; set; }
		public string CurrentUpdateId { get; set; }

		public CustomCmsClientLocalConfig CustomCmsConfig { get; set; }

		public DorreNexLocalConfig()
		{
			CustomCmsConfig = CustomCmsClientLocalConfig.GetDefaultConfig();
		}

		public static DorreNexLocalConfig TryLoadFromFile(string path)
		{
			try
			{
				return LoadFromFile(path);
			}
			catch (Exception e)
			{
				Logger.Error($"Can't load local config from {path}: {e.Message}");
				return new DorreNexLocalConfig();
			}
		}

		public static DorreNexLocalConfig LoadFromFile(string path)
		{
			return Utils.LoadYamlFile<DorreNexLocalConfig>(path);
		}

		public void SaveToFile(string path)
		{
			lock (_lockObject)
			{
				Utils.SaveYamlFile(path, this);
			}
		}
	}
}
