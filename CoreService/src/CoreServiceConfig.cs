/*
 * Holds a settable default playlist core name and a core-message logging flag that only the
 * two-argument constructor sets.
 */
namespace CoreService
{
	public class CoreServiceConfig
	{
		public string DefaultPlaylistCoreName { get; set; }

		public bool LogCoreMessages { get; private set; }

		public CoreServiceConfig()
		{
		}

		public CoreServiceConfig(string defaultPlaylistCoreName,
			bool logCoreMessages)
		{
			DefaultPlaylistCoreName = defaultPlaylistCoreName;
			LogCoreMessages = logCoreMessages;
		}
	}
}
