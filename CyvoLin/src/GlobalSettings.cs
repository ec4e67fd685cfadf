/*
 * Plain settings containers with public fields only and no defaults or logic, grouped so that
 * GlobalSettingData holds one object per zone plus device-level strings.
 */
namespace CyvoLin
{
	public class MediaZone
	{
		public string path;
		public string mediaCRM;
		public string blkdev;

	}
	public class PlaylistsZone
	{
		public string path;
		public string playlistsCRM;

	}

	public class Zone485
	{
		public string dev;
		public string className;
		public bool getty;
		public bool verbose;
		public bool no_encrypt;

	}

	public class SettigsZone
	{
		public string path;
		public string serial;
		public string platformToken;

	}

	public class firmwareZone
	{
		public string pic18f26;
	}


	/// <summary>
	/// Root settings object; each zone field stays null until assigned, so callers must check
	/// before reading nested values.
	/// </summary>
	public class GlobalSettingData
	{
		public MediaZone media;
		public PlaylistsZone playlists;
		public SettigsZone Settings;
		public Zone485 RS485;
		public firmwareZone firmware;
		public string deviceType;
		public string release;


	}

}
