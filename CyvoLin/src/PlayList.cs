using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CyvoLin
{
    /// <summary>
    /// Playlist files and the player's queue. A playlist file has one line per media:
    /// "start;name;repeat;length;type;mediaId;campaignId;size;hash" (the CRM service's format).
    /// </summary>
    public class PlayList
    {
        public struct ListPlay
        {
            public string Name;
            public int Duration;
            public int len;
            public string type;
            public string mediaId;
            public string campaignId;
        }

        public static ListPlay[] ListForPlay;
        public static ListPlay[] ListForSave;
        public static string ActivMedia = "0";
        /// <summary>
        /// 0 while a playlist plays, 1 while a single media or notice plays.
        /// </summary>
        public static int FlagMedia = 0;
        /// <summary>
        /// Length in seconds of one pass of the loaded playlist.
        /// </summary>
        public static int All_Len = 0;
        /// <summary>
        /// Entries of the last loaded playlist left out because their media is missing or unsigned.
        /// </summary>
        public static int PlaylistNull = 0;
        public static bool FlagKillVLC = false;
        public static bool FlagCRM_Playlist_OK = false;
        public static string FilePathForSettingLocal = "";

        /// <summary>
        /// Loads a playlist into the player's queue. Player playlists (FlagSign) take only signed
        /// media, unless a demo licence runs; CRM playlists take their media as they are.
        /// </summary>
        public bool SetPlayList(string NamePlaylist, string PathPlaylist, string PathMedia, Socket_LIB VLC, bool FlagSign)
        {
            if (!FlagSign)
            {
                FlagCRM_Playlist_OK = false;
            }
            if (NamePlaylist == "" || !File.Exists(PathPlaylist + NamePlaylist))
            {
                return false;
            }
            List<ListPlay> List = new List<ListPlay>();
            int Null = 0;
            foreach (ListPlay Item in GetPlaylist(PathPlaylist + NamePlaylist, PathMedia, false))
            {
                ListPlay Media = Item;
                sqLite.Table1 Info = SearchInBase(PathMedia, Media.Name, Media.Name.StartsWith(Setting.mediaCRM) ? TypeMedia.CRM : TypeMedia.Player);
                if (!File.Exists(PathMedia + Media.Name) || (FlagSign && !Info.sign && !MainClass.FlagLicenseDemo))
                {
                    Null++;
                    continue;
                }
                if (Media.len == 0)
                {
                    try
                    {
                        Media.len = (int)Math.Round(Convert.ToDouble(Info.duaration));
                    }
                    catch { }
                }
                List.Add(Media);
            }
            PlaylistNull = Null;
            if (List.Count == 0)
            {
                return false;
            }
            VLC.Send("clear");
            All_Len = 0;
            foreach (ListPlay Media in List)
            {
                for (int i = 0; i < Math.Max(Media.Duration, 1); i++)
                {
                    VLC.Send("add " + PathMedia + Media.Name);
                }
                All_Len += Media.len * Math.Max(Media.Duration, 1);
            }
            ListForPlay = List.ToArray();
            FlagMedia = 0;
            ActivMedia = "0";
            if (!FlagSign)
            {
                FlagCRM_Playlist_OK = true;
            }
            return true;
        }

        public void SetPlayMedia(string PathMedia, string NameMedia)
        {
            SetPlayMedia(PathMedia, NameMedia, 500);
        }

        public void SetPlayMedia(string PathMedia, string NameMedia, int Delay)
        {
            SetPlayMedia(PathMedia, NameMedia, Delay, true);
        }

        /// <summary>
        /// Plays one media (a notice or an uploaded file) alone; Delay is the wait in ms before the
        /// display is switched on, Repeat whether the player loops it.
        /// </summary>
        public void SetPlayMedia(string PathMedia, string NameMedia, int Delay, bool Repeat)
        {
            if (NameMedia == "" || !File.Exists(PathMedia + NameMedia))
            {
                return;
            }
            MainClass.VLC.Send("clear");
            ListPlayClear();
            MainClass.VLC.Send(Repeat ? "repeat on" : "repeat off");
            MainClass.VLC.Send("add " + PathMedia + NameMedia);
            FlagMedia = 1;
            MainClass.VLC.Send("goto 1");
            Thread.Sleep(Delay);
            MainClass.Display.Display_OFF = false;
            MainClass.Display.BlinkOn();
        }

        public static void ListPlayClear()
        {
            ListForPlay = null;
            All_Len = 0;
            ActivMedia = "0";
        }

        /// <summary>
        /// Reads a playlist file; with FlagExist only the entries whose media is in PathMedia.
        /// </summary>
        public ListPlay[] GetPlaylist(string FilePlaylist, string PathMedia, bool FlagExist)
        {
            List<ListPlay> List = new List<ListPlay>();
            foreach (string Line in File.ReadAllLines(FilePlaylist))
            {
                string[] Part = Line.Trim().Split(';');
                if (Part.Length < 2 || Part[1] == "")
                {
                    continue;
                }
                ListPlay Media = new ListPlay { Name = Part[1], Duration = 1, type = "video", mediaId = "", campaignId = "" };
                int Number;
                if (Part.Length > 2 && int.TryParse(Part[2], out Number)) Media.Duration = Number;
                if (Part.Length > 3 && int.TryParse(Part[3], out Number)) Media.len = Number;
                if (Part.Length > 4) Media.type = Part[4];
                if (Part.Length > 5) Media.mediaId = Part[5];
                if (Part.Length > 6) Media.campaignId = Part[6];
                if (FlagExist && !File.Exists(PathMedia + Media.Name))
                {
                    continue;
                }
                List.Add(Media);
            }
            return List.ToArray();
        }

        public void SavePlayList(string FilePlaylist)
        {
            List<string> Lines = new List<string>();
            foreach (ListPlay Media in ListForSave)
            {
                Lines.Add("0;" + Media.Name + ";" + Media.Duration + ";" + Media.len + ";" + Media.type + ";" + Media.mediaId + ";" + Media.campaignId);
            }
            File.WriteAllLines(FilePlaylist, Lines);
            MainClass.Fsync();
        }

        public string DellPlayList(string NamePlaylist, string PathPlaylist)
        {
            if (!File.Exists(PathPlaylist + NamePlaylist))
            {
                return NamePlaylist + "\nFile does not exist";
            }
            File.Delete(PathPlaylist + NamePlaylist);
            MainClass.Fsync();
            return NamePlaylist + "\nDelete OK";
        }

        /// <summary>
        /// The media database record of a file, probed and recorded now when it has none.
        /// </summary>
        public sqLite.Table1 SearchInBase(string PathMedia, string NameMedia, TypeMedia Type)
        {
            sqLite.Table1 Info = SearchInBaseFast(PathMedia, NameMedia, Type);
            string File1 = (Type == TypeMedia.Notification ? MainClass.SettingLocal.FilePathForLogo : PathMedia) + NameMedia;
            if (Info.hash != "-" || !File.Exists(File1))
            {
                return Info;
            }
            MainClass.mut_FFPROBE.WaitOne(3000);
            try
            {
                FileInfo fileInfo = new FileInfo(File1);
                FFmpegMediaInfo MediaInfo = new FFmpegMediaInfo(File1);
                Info.duaration = MediaInfo.Duration.TotalSeconds.ToString();
                Info.codec = MediaInfo.Streams[0].PixelFormat;
                Info.size = fileInfo.Length.ToString();
                Info.hash = ComputeMD5Checksum(File1);
                Info.date = fileInfo.LastWriteTime.ToShortTimeString();
                Info.sign = Type == TypeMedia.Notification || sqLite.DigitalSign.PublicDecryptionFile(File1, MainClass.SettingLocal.ClientID);
                MainClass.DB_Media.Table_Media = Info;
                MainClass.DB_Media.Write(sqTableName.media);
            }
            catch
            {
                Info.hash = "-";
            }
            MainClass.mut_FFPROBE.ReleaseMutex();
            return Info;
        }

        /// <summary>
        /// The media database record of a file as it is; "-" in every text field when there is none.
        /// </summary>
        public sqLite.Table1 SearchInBaseFast(string PathMedia, string NameMedia, TypeMedia Type)
        {
            sqLite.Table1 Info = new sqLite.Table1 { name = (Type == TypeMedia.Notification ? "notifications/" : "") + NameMedia, size = "-", duaration = "-", hash = "-", date = "-", codec = "-" };
            MainClass.DB_Media.Table_Media = Info;
            if (MainClass.DB_Media.Search(sqTableName.media))
            {
                return MainClass.DB_Media.Table_Media;
            }
            return Info;
        }

        public static string ComputeMD5Checksum(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            using (MD5 md5 = MD5.Create())
            {
                byte[] checkSum = md5.ComputeHash(fs);
                return BitConverter.ToString(checkSum).Replace("-", String.Empty).ToLower();
            }
        }
    }
}
