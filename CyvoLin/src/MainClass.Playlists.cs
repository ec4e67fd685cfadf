/*
 * Selects and starts what the VLC player shows, based on the device Mode, CRM activation and the
 * SD card and loading flags, and reacts to messages from the VLC and IR service connections.
 * PlayerSetPlaylist and CRMSetPlaylist load a playlist file through PlayList.SetPlayList and then
 * either play from item 1 or blank the display. On failure they fall back to a logo or
 * notification clip. The other *SetPlaylist helpers build a short notification playlist by sending
 * "clear", "add" and "goto 1" to VLC directly. OnReciveVLC parses VLC status lines to advance
 * CountMediaPlay, stamp DateStart/DateStop, report media views and apply a pending CRM playlist,
 * and on CONNECTED it calls SetModePlaylist again. All state is shared static fields of MainClass,
 * and each playlist change queues ClearRAM_MEMORY(2000) on the thread pool so the caller does not
 * wait for it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace CyvoLin
{
    internal partial class MainClass
    {
        /// <summary>
        /// Does nothing while FlagSDCard is set. When activated, it loads SettingLocal.PlaylistName
        /// from FilePathForPlaylist. When not activated, it shows the large activation notice, or
        /// the Wi-Fi host screen in mode 3, instead of any playlist.
        /// </summary>
        public static void PlayerSetPlaylist()
        {
            if (FlagSDCard == false)
            {
                if (FlagActivationCRM)
                {
                    if (PlayList.SetPlayList(SettingLocal.PlaylistName, SettingLocal.FilePathForPlaylist, SettingLocal.FilePathForMedia, VLC, true))
                    {
                        // Playback starts when the player is not flagged stopped or when
                        // PlayList.PlaylistNull is positive. Otherwise the display is blanked, and
                        // on a wall (FlagWall) VLC is stopped with ActivMedia "0", while other
                        // devices still jump to item 1.
                        if (FlagPlayerStop == false || PlayList.PlaylistNull > 0)
                        {
                            // Primes the counter that OnReciveVLC advances on each "new input"
                            // event. With a 3-item list it starts at 2, the next new input makes
                            // it 3, and the one after exceeds the length and wraps to 1.
                            CountMediaPlay = PlayList.ListForPlay.Length - 1;
                            VLC.Send("goto 1");
                            Thread.Sleep(500);
                            Display.Display_OFF = false;
                            Display.BlinkOn();
                        }
                        else
                        {
                            Display.Display_OFF = true;
                            Display.BlinkOff();
                            FlagBlinkOn = true;
                            if (FlagWall)
                            {
                                PlayList.ActivMedia = "0";

                                VLC.Send("stop");
                            }
                            else
                            {
                                CountMediaPlay = PlayList.ListForPlay.Length - 1;
                                VLC.Send("goto 1");
                                System.Threading.Thread.Sleep(200);
                            }
                            Console.WriteLine("Stop player");
                        }
                        // Runs in the background so the playlist switch returns without waiting
                        // the 2000 passed to ClearRAM_MEMORY.
                        Task.Run(() =>
                        {
                            ClearRAM_MEMORY(2000);
                        });
                    }
                    else
                    {
                        // FlagSDCard is read again after the load, so if it was set while
                        // SetPlayList ran, no fallback screen is shown.
                        if (FlagSDCard == false)
                        {
                            Console.Write("Error VLC Playlist!\n");
                            // While PlayList.FlagKillVLC is set the fallback is skipped;
                            // OnReciveVLC clears that flag when VLC reports CONNECTED.
                            if (PlayList.FlagKillVLC == false)
                            {
                                if (Mode == 3)
                                {
                                    WifiHostSetPlaylist();
                                }
                                else
                                {
                                    PlayList.SetPlayMedia(SettingLocal.FilePathForLogo, Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Logo.Default, NotificationType.Default));
                                }
                            }
                        }
                    }
                }
                else
                {
                    Console.Write("Error NotRegistered!\n");
                    if (Mode == 3)
                    {
                        WifiHostSetPlaylist();
                    }
                    else
                    {
                        PlayList.SetPlayMedia(SettingLocal.FilePathForLogo, Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.NotActivate.ActivationBig, NotificationType.NotActivate));
                    }
                }
            }
        }

        /// <summary>
        /// Loads the CRM playlist. By default this is "playlist.txt" in FilePathForPlaylistCRM, but
        /// if the current PlaylistName already starts with PathPlaylistsCRM, that name is loaded
        /// from FilePathForPlaylist instead. Failure falls back to the default logo, and a missing
        /// activation shows the activation notice.
        /// </summary>
        public static void CRMSetPlaylist()
        {
            Console.Write("CRM SET PLAYLIST\n");
            if (FlagSDCard == false)
            {
                if (FlagActivationCRM)
                {
                    // Example: with PathPlaylistsCRM "crm/" and PlaylistName "crm/playlist.txt"
                    // the auto branch is taken; with PlaylistName "Playlist.txt" the default CRM
                    // file is used.
                    bool FlagSetAutoPlaylist = SettingLocal.PlaylistName.Trim().StartsWith(SettingLocal.PathPlaylistsCRM);

                    string NamePlaylist = "playlist.txt";
                    string PathPlaylist = SettingLocal.FilePathForPlaylistCRM;
                    // String.StartsWith("") is true for every string, so an empty prefix would
                    // otherwise make every playlist name count as a CRM one.
                    if (SettingLocal.PathPlaylistsCRM == "")
                    {
                        FlagSetAutoPlaylist = false;
                    }
                    if (FlagSetAutoPlaylist)
                    {
                        NamePlaylist = SettingLocal.PlaylistName;
                        PathPlaylist = SettingLocal.FilePathForPlaylist;
                    }
                    // Unlike PlayerSetPlaylist, this passes false as the last SetPlayList
                    // argument.
                    if (PlayList.SetPlayList(NamePlaylist, PathPlaylist, SettingLocal.FilePathForMedia, VLC, false))
                    {
                        if (!FlagSetAutoPlaylist)
                        {
                            // After the default CRM file loads, PlaylistName is rewritten to the
                            // prefixed name, so a later call passes the StartsWith test (when the
                            // prefix is non-empty) and takes the auto branch.
                            SettingLocal.PlaylistName = SettingLocal.PathPlaylistsCRM + "playlist.txt";
                        }
                        // The PLAYLIST_UPDATE log is sent to the CRM only when PlayList reports
                        // the CRM playlist as valid.
                        if (PlayList.FlagCRM_Playlist_OK)
                        {
                            SendCRM_ErrorWarning("log", CODE_CRM.PLAYLIST_UPDATE, "PLAYLIST_UPDATE", "");
                        }
                        // Same start-or-blank logic as PlayerSetPlaylist; see the trace of
                        // CountMediaPlay there.
                        if (FlagPlayerStop == false || PlayList.PlaylistNull > 0)
                        {
                            CountMediaPlay = PlayList.ListForPlay.Length - 1;
                            VLC.Send("goto 1");
                            Thread.Sleep(500);
                            Display.Display_OFF = false;
                            Display.BlinkOn();
                        }
                        else
                        {
                            Display.Display_OFF = true;
                            Display.BlinkOff();
                            FlagBlinkOn = true;
                            if (FlagWall)
                            {
                                PlayList.ActivMedia = "0";

                                VLC.Send("stop");
                            }
                            else
                            {
                                CountMediaPlay = PlayList.ListForPlay.Length - 1;
                                VLC.Send("goto 1");
                                System.Threading.Thread.Sleep(200);
                            }
                            Console.WriteLine("Stop player");
                        }
                        Task.Run(() =>
                        {
                            ClearRAM_MEMORY(2000);
                        });
                    }
                    else
                    {
                        // Here the failure path has no FlagSDCard recheck or FlagKillVLC test; it
                        // always switches to the default logo.
                        Console.Write("Error VLC Playlist!\n");
                        PlayList.SetPlayMedia(SettingLocal.FilePathForLogo, Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Logo.Default, NotificationType.Default));
                    }
                }
                else
                {
                    Console.Write("Error NotRegistered!\n");
                    PlayList.SetPlayMedia(SettingLocal.FilePathForLogo, Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.NotActivate.ActivationBig, NotificationType.NotActivate));
                }
            }
        }

        /// <summary>
        /// Builds a notification playlist of up to two clips: the activation notice first when not
        /// activated, then the Wi-Fi host screen. Each clip is added only if its file exists. It is
        /// skipped while an SD card is in use or FlagLoading is set, but the memory clear is queued
        /// either way.
        /// </summary>
        private static void WifiHostSetPlaylist()
        {
            if (FlagSDCard == false && FlagLoading == false)
            {
                VLC.Send("clear");
                PlayList.ListPlayClear();
                if (FlagActivationCRM == false)
                {
                    if (File.Exists(SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.NotActivate.ActivationBig, NotificationType.NotActivate)))
                    {
                        VLC.Send("add " + SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.NotActivate.ActivationBig, NotificationType.NotActivate));
                    }
                }
                if (File.Exists(SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.WifiHost.Default, NotificationType.Default)))
                {
                    VLC.Send("add " + SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.WifiHost.Default, NotificationType.Default));
                }
                // FlagMedia 1 marks notification playback, so OnReciveVLC leaves ActivMedia alone;
                // it only updates ActivMedia when FlagMedia is 0.
                PlayList.FlagMedia = 1;
                // If neither file exists, nothing was added and "goto 1" is sent to an empty VLC
                // list.
                VLC.Send("goto 1");
                Thread.Sleep(500);
                Display.Display_OFF = false;
                Display.BlinkOn();
            }
            Task.Run(() =>
            {
                ClearRAM_MEMORY(2000);
            });
        }

        /// <summary>
        /// Same pattern as WifiHostSetPlaylist, with the default logo as the second clip.
        /// </summary>
        private static void LogoSetPlaylist()
        {
            if (FlagSDCard == false && FlagLoading == false)
            {
                VLC.Send("clear");
                PlayList.ListPlayClear();
                if (FlagActivationCRM == false)
                {
                    if (File.Exists(SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.NotActivate.ActivationBig, NotificationType.NotActivate)))
                    {
                        VLC.Send("add " + SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.NotActivate.ActivationBig, NotificationType.NotActivate));
                    }
                }
                if (File.Exists(SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Logo.Default, NotificationType.Default)))
                {
                    VLC.Send("add " + SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Logo.Default, NotificationType.Default));
                }
                PlayList.FlagMedia = 1;
                VLC.Send("goto 1");
                Thread.Sleep(500);
                Display.Display_OFF = false;
                Display.BlinkOn();
            }
            Task.Run(() =>
            {
                ClearRAM_MEMORY(2000);
            });
        }

        /// <summary>
        /// Setting RS232.FlagDiagnostic makes SetModePlaylist in mode 1 skip PlayerSetPlaylist, so
        /// the diagnostic clip is not replaced.
        /// </summary>
        public static void DiagnosticSetPlaylist()
        {
            RS232.FlagDiagnostic = true;
            PlayList.SetPlayMedia(SettingLocal.FilePathForLogo, Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Diagnostic.Default, NotificationType.Default));
        }

        /// <summary>
        /// Builds up to three clips: the activation notice when not activated, the Wi-Fi host
        /// screen only when Display.WIFI_HOST() is true, then the subscription notice. Unlike the
        /// logo and Wi-Fi variants it ignores FlagLoading and waits 1000 ms after "goto 1".
        /// </summary>
        private static void ErrorLicenceSetPlaylist()
        {
            if (FlagSDCard == false)
            {
                VLC.Send("clear");
                PlayList.ListPlayClear();
                if (FlagActivationCRM == false)
                {
                    if (File.Exists(SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.NotActivate.ActivationBig, NotificationType.NotActivate)))
                    {
                        VLC.Send("add " + SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.NotActivate.ActivationBig, NotificationType.NotActivate));
                    }
                }
                if (Display.WIFI_HOST())
                {
                    if (File.Exists(SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.WifiHost.Default, NotificationType.Default)))
                    {
                        VLC.Send("add " + SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.WifiHost.Default, NotificationType.Default));
                    }
                }
                if (File.Exists(SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Subscription.Default, NotificationType.Default)))
                {
                    VLC.Send("add " + SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Subscription.Default, NotificationType.Default));
                }
                PlayList.FlagMedia = 1;
                VLC.Send("goto 1");
                Thread.Sleep(1000);
                Display.Display_OFF = false;
                Display.BlinkOn();
            }
            Task.Run(() =>
            {
                ClearRAM_MEMORY(2000);
            });
        }

        private static void ErrorSetPlaylist()
        {
        }

        /// <summary>
        /// Handles one text line from the VLC connection. DISCONNECTED triggers a restart, status
        /// lines are parsed only in modes 0, 1 and 3, and CONNECTED is checked separately at the
        /// end in every mode.
        /// </summary>
        private static void OnReciveVLC(string Message)
        {
            string[] MessageSeparator;
            // Flag_DISCONNECTED blocks re-entry while the restart runs; it is cleared only after
            // StartPlayer returns.
            if (Message == "DISCONNECTED" && Flag_DISCONNECTED == false)
            {
                Flag_DISCONNECTED = true;
                Display.BlinkOff();
                Display.FlagVLC = false;
                SendCRM_ErrorWarning("error", CODE_CRM.ERROR_PLAYER, "ERROR_PLAYER", "");
                switch (Mode)
                {
                    case 0:
                        // Only mode 0 records the stop time of the interrupted item.
                        DateStop = DateTime.Now.ToUniversalTime();
                        break;
                    case 1:
                        break;
                    case 2:
                        break;
                    case 3:
                        break;
                    case 4:
                        break;
                    case 5:
                        break;
                    case 6:
                        break;
                    case 255:
                        break;
                }
                Thread.Sleep(500);
                StartPlayer();
                Flag_DISCONNECTED = false;
            }
            else if (Mode == 0 || Mode == 3 || Mode == 1)
            {
                try
                {
                    // Example: "status change: ( stop state: 0 )\r" splits on ':' into "status
                    // change", " ( stop state" and " 0 )\r", and the third part is cut at '\r'
                    // before the comparison below.
                    MessageSeparator = Message.Split(':').ToArray<string>();
                    switch (MessageSeparator[0])
                    {
                        case "status change":
                            if (MessageSeparator[1] == " ( stop state")
                            {
                                // A stop line without a third part throws IndexOutOfRangeException
                                // here; it is swallowed so the pending-CRM step below still runs.
                                try
                                {
                                    if (MessageSeparator[2].Split('\r').ToArray<string>()[0] == " 0 )")
                                    {
                                        if (FlagGlobalSync == false)
                                        {
                                            DateStop = DateTime.Now.ToUniversalTime();
                                        }
                                        // The nested if has no braces; the media view is reported
                                        // only in modes 0 and 3, when not stopped and not in
                                        // global sync, for item CountMediaPlay - 1 with the
                                        // DateStart/DateStop pair.
                                        if (PlayList.ListForPlay != null)
                                            if (Mode == 0 || Mode == 3)
                                            {
                                                if (FlagStop == false)
                                                {
                                                    if (FlagGlobalSync == false)
                                                    {
                                                        SendCRM_Servise("mediaView", CountMediaPlay - 1, DateStart, DateStop);
                                                    }
                                                }
                                            }
                                        if (PlayList.FlagMedia == 0)
                                        {
                                            if (PlayList.ListForPlay != null)
                                            {
                                                // With a 3-item list, CountMediaPlay 2 gives
                                                // ActivMedia "2" and CountMediaPlay 3 gives "0";
                                                // FlagStop forces "0" in every case.
                                                if (CountMediaPlay >= PlayList.ListForPlay.Length)
                                                {
                                                    PlayList.ActivMedia = "0";
                                                }
                                                else
                                                {
                                                    PlayList.ActivMedia = CountMediaPlay.ToString();
                                                }
                                                if (FlagStop)
                                                {
                                                    PlayList.ActivMedia = "0";
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                // A CRM playlist update is applied only on a stop state in mode 0,
                                // so the switch waits for the current item to end.
                                if (Mode == 0)
                                {
                                    if (FlagCRM_SET_Playlist)
                                    {
                                        FlagCRM_SET_Playlist = false;
                                        bool FlagSetAutoPlaylist = SettingLocal.PlaylistName.Trim().StartsWith(SettingLocal.PathPlaylistsCRM);

                                        if (SettingLocal.PathPlaylistsCRM == "")
                                        {
                                            FlagSetAutoPlaylist = false;
                                        }
                                        if (FlagSetAutoPlaylist)
                                        {
                                            // A prefixed name other than the CRM default is reset
                                            // to "Playlist.txt" and saved with SaveSettingLocal
                                            // before CRMSetPlaylist reads PlaylistName.
                                            if (SettingLocal.PlaylistName != SettingLocal.PathPlaylistsCRM + "playlist.txt")
                                            {
                                                SettingLocal.PlaylistName = "Playlist.txt";
                                                SettingLocal.SaveSettingLocal("PlaylistName", SettingLocal.PlaylistName);
                                            }
                                        }
                                        CRMSetPlaylist();
                                    }
                                }
                            }
                            else
                            {
                                if (MessageSeparator[1] == " ( new input")
                                {
                                    if (PlayList.ListForPlay != null && FlagStop == false)
                                    {
                                        // Each new input advances the counter, and a value beyond
                                        // the list length wraps to 1. For a 3-item list, 3 becomes
                                        // 4 and then 1.
                                        CountMediaPlay++;

                                        if (PlayList.ListForPlay != null)
                                        {
                                            if (CountMediaPlay > PlayList.ListForPlay.Length)
                                            {
                                                CountMediaPlay = 1;
                                            }
                                        }
                                        if (FlagGlobalSync == false)
                                        {
                                            DateStart = DateTime.Now.ToUniversalTime();
                                        }
                                        if (PlayList.FlagMedia == 0)
                                        {
                                            // ActivMedia holds CountMediaPlay - 1, so counter 1
                                            // gives "0".
                                            PlayList.ActivMedia = (CountMediaPlay - 1).ToString();
                                        }
                                    }
                                    else
                                    {
                                        // With no list or when FlagStop is set, the active media
                                        // is reported as "0".
                                        PlayList.ActivMedia = "0";
                                    }
                                }
                            }
                            break;
                        case "filesystem access error":
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                }
            }
            // ServerTCP_Service is created only on the first connection, guarded by
            // Flag_VLC_START. Every connection then reapplies the mode playlist once both
            // FlagCheckLic and FlagLoadMode are set, carrying FlagSetModeSuccess through.
            if (Message == "CONNECTED")
            {
                PlayList.FlagKillVLC = false;
                if (!Flag_VLC_START)
                {
                    ServerServis = new ServerTCP_Service();
                    Flag_VLC_START = true;
                }

                Display.FlagVLC = true;
                Console.Write("Client Connected to VLC!\n");
                if (FlagCheckLic && FlagLoadMode)
                {
                    SetModePlaylist(FlagSetModeSuccess);
                }
            }
        }

        /// <summary>
        /// Passing false makes every mode load its normal playlist instead of a success
        /// notification.
        /// </summary>
        public static void SetModePlaylist()
        {
            SetModePlaylist(false);
        }
        /// <summary>
        /// In modes 0 and 1, a true argument shows a success clip in the background with 2000
        /// passed to SetPlayMedia, and FlagSetModeSuccess is cleared so the next CONNECTED loads
        /// the real playlist. Mode 2 and any value not listed change nothing, including
        /// FlagSetModeSuccess.
        /// </summary>
        public static void SetModePlaylist(bool FlagSetMode)
        {
            switch (Mode)
            {
                case 0:
                    if (FlagSetMode)
                    {
                        FlagSetModeSuccess = false;
                        Task.Run(() =>
                        {
                            MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Success.SetCRM, NotificationType.Success), 2000);
                        });
                    }
                    else
                    {
                        CRMSetPlaylist();
                    }
                    // Mode 0 always turns the circle indicator off; mode 1 does so only in its
                    // non-success branch.
                    Display.СircleOFF();
                    break;
                case 1:
                    if (FlagSetMode)
                    {
                        FlagSetModeSuccess = false;
                        Task.Run(() =>
                        {
                            MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Success.SetPlayer, NotificationType.Success), 2000);
                        });
                    }
                    else
                    {
                        if (RS232.FlagDiagnostic == false) { PlayerSetPlaylist(); }
                        Display.СircleOFF();
                    }
                    break;
                case 2:
                    break;
                case 3:
                    FlagSetModeSuccess = false;
                    PlayerSetPlaylist();
                    Display.СircleOFF();
                    break;
                case 4: FlagSetModeSuccess = false; break;
                case 5:
                    FlagSetModeSuccess = false;
                    ErrorSetPlaylist();
                    Display.СircleOFF();
                    break;
                case 6:
                    FlagSetModeSuccess = false;
                    break;
                case 7:
                    FlagSetModeSuccess = false;
                    ErrorLicenceSetPlaylist();
                    Display.СircleOFF();
                    break;
                case 255: FlagSetModeSuccess = false; break;
            }
        }

        /// <summary>
        /// Forwards every message whose first line is non-empty and is not a connection status to
        /// OnReceiveServisCRM unchanged. DISCONNECTED restarts the IR connection after 500 ms.
        /// </summary>
        private static void OnReceiveServisIR(string Message)
        {
            // Seeded with one empty entry so Answer[0] still exists if Split throws; a null
            // Message then ends with nothing forwarded and no restart.
            string[] Answer = new string[] { "" };


            try
            {
                Answer = Message.Split('\n').ToArray<string>();
            }
            catch
            { };
            if (Answer[0] != "" && Answer[0] != "DISCONNECTED" && Answer[0] != "CONNECTED")
            {
                OnReceiveServisCRM(Message);
            }
            if (Message == "CONNECTED")
            {
                Console.WriteLine("CONNECTED  IR");
            }
            else
            if (Message == "DISCONNECTED")
            {
                Thread.Sleep(500);
                StartIR();
            }
        }
    }
}
