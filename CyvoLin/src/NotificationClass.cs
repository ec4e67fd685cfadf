/*
 * Keeps the media file names shown for each notification kind, loaded from a JSON settings file on
 * top of built-in defaults, and picks which file to play for a notification type. The constructor
 * fills Settings with defaults first and then lets the file overwrite only the keys it contains; a
 * missing or unparsable file leaves the defaults. GetFileName checks candidate names against a
 * directory prefix and falls back to the zone's Default entry. SettingsNotification holds one zone
 * object per kind, and the two JSON helpers convert such a tree to and from a string.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;

namespace CyvoLin
{
    class NotificationClass
    {
        /// <summary>
        /// Every zone object inside is created here, so SetDefaultSettings and PopulateObject can
        /// write into them without null checks.
        /// </summary>
        public SettingsNotification Settings = new SettingsNotification();
        public NotificationClass(string PathSetting)
        {
            // Done before reading the file so that keys absent from the JSON keep these values
            // instead of staying null.
            SetDefaultSettings();

            if (File.Exists(PathSetting))
            {
                try
                {
                    string str = File.ReadAllText(PathSetting);
                    // Fills the defaults set above with whatever the file holds. Fields absent
                    // from the JSON keep the values SetDefaultSettings gave them.
                    Newtonsoft.Json.JsonConvert.PopulateObject(str, Settings);
                }
                catch {
                    Console.WriteLine("Error : parsing " + PathSetting);
                    // Settings was already assigned by SetDefaultSettings before the try, so this
                    // refills the same object; any values the file set before the error are
                    // overwritten with the defaults here.
                    SetDefaultSettings();
                }
            }
            else
            {
                Console.WriteLine("Error : file " + PathSetting + " does not exist");
                // Settings already holds the defaults from the first call, so this leaves the same
                // values in place.
                SetDefaultSettings();
            }
        }
        
        /// <summary>
        /// Path is joined to the name by plain string concatenation, so it must end with a
        /// directory separator. The result is a bare file name, not a full path, or "" when no
        /// candidate exists or the type has no case. Example: Path "/media/", FileName "X.mp4"
        /// missing, type Error, "/media/Error.mp4" present: the result is "Error.mp4".
        /// </summary>
        public string GetFileName(string Path, string FileName, NotificationType TYPE)
        {
            string MediaFileName = "";
            switch (TYPE)
            {
                // No fallback for this type: a missing file gives "".
                case NotificationType.Default:
                    if (File.Exists(Path + FileName))
                    {
                        MediaFileName = FileName;
                    }
                    break;
                case NotificationType.Error:
                    if (File.Exists(Path + FileName))
                    {
                        MediaFileName = FileName;
                    }
                    else
                    if (File.Exists(Path + Settings.Error.Default))
                    {
                        MediaFileName = Settings.Error.Default;
                    }
                    break;
                case NotificationType.Success:
                    if (File.Exists(Path + FileName))
                    {
                        MediaFileName = FileName;
                    }
                    else
                    if (File.Exists(Path + Settings.Success.Default))
                    {
                        MediaFileName = Settings.Success.Default;
                    }
                    break;
                // Returned without any existence check, so the name may point to a file that is
                // not there.
                case NotificationType.ConvertDiagnostic:
                    MediaFileName = FileName;
                    break;
                case NotificationType.Wait:
                    if (File.Exists(Path + FileName))
                    {
                        MediaFileName = FileName;
                    }
                    else
                    if (File.Exists(Path + Settings.Wait.Default))
                    {
                        MediaFileName = Settings.Wait.Default;
                    }
                    break;
                case NotificationType.NotActivate:
                    // Outside production test mode the caller's FileName is ignored and the Test
                    // entry is tried first. The chain then falls back to ActivationBig and then
                    // Default; with the built-in defaults both are "NotRegistered.mp4", so the
                    // last check tests the same file again.
                    if (!MainClass.SettingLocal.ProductionTest)
                    {
                        FileName = Settings.NotActivate.Test;
                    }

                    if (File.Exists(Path + FileName))
                    {
                        MediaFileName = FileName;
                    }else
                    if (File.Exists(Path + Settings.NotActivate.ActivationBig))
                    {
                        MediaFileName = Settings.NotActivate.ActivationBig;
                    }
                    else
                    if (File.Exists(Path + Settings.NotActivate.Default))
                    {
                        MediaFileName = Settings.NotActivate.Default;
                    }
                    break;
                // Any other enum value leaves MediaFileName as "".
                default:
                    break;
            }
            return MediaFileName;
        }
        /// <summary>
        /// Writes into the existing zone objects rather than building a new SettingsNotification,
        /// so references already taken to Settings see the reset.
        /// </summary>
        public void SetDefaultSettings()
        {
            Settings.Diagnostic.Default = "Diagnostic.mp4";

            Settings.Downloading.Default = "Downloading.mp4";

            Settings.EjectSD.Default = "EjectSD.mp4";

            Settings.Error.Default = "Error.mp4";

            // These copy the value Default has at this moment, so Default must be set first. A
            // later change to Error.Default, for example from the JSON, does not carry over to
            // these entries.
            Settings.Error.Activation = Settings.Error.Default;
            Settings.Error.Memory = Settings.Error.Default;
            Settings.Error.UpdateApp = Settings.Error.Default;
            Settings.Error.UpdateSD = Settings.Error.Default;
            Settings.Error.ActivationLimit = Settings.Error.Default;

            
            Settings.ErrorInternetConnect.Default = "ErrorInternetConnect.mp4";
            Settings.ErrorNetworkConnect.Default = "ErrorNetworkConnect.mp4";

            Settings.IncorrectData.Default = "IncorrectData.mp4";

            Settings.Wait.Default = "Loading.mp4";

            // Same copy rule as the Error entries: these equal "Loading.mp4" unless the file sets
            // them separately.
            Settings.Wait.Activation = Settings.Wait.Default;
            Settings.Wait.Update = Settings.Wait.Default;
            Settings.Wait.VideoConvert = Settings.Wait.Default;

            Settings.Logo.Default = "Logo_brarolia.mp4";

            Settings.NotActivate.Default = "NotRegistered.mp4";
            Settings.NotActivate.ActivationBig = "NotRegistered.mp4";
            Settings.NotActivate.Test = "Test.mp4";

            Settings.Subscription.Default = "Subscription.mp4";

            Settings.Success.Default = "Success.mp4";

            // Same copy rule: these hold "Success.mp4" unless the file overrides each one.
            Settings.Success.Activation = Settings.Success.Default;
            Settings.Success.SyncNetworkSettings = Settings.Success.Default;
            Settings.Success.UpdateApp = Settings.Success.Default;
            Settings.Success.SetCRM = Settings.Success.Default;
            Settings.Success.SetPlayer = Settings.Success.Default;
            Settings.Success.SetSpeed = Settings.Success.Default;

            Settings.WifiHost.Default = "WifiHost.mp4";

            Settings.NoMediaSignature.Default = "NoMediaSignature.mp4";

            Settings.IncorrectPlaylistFormat.Default = "IncorrectPlaylistFormat.mp4";
        }

        /// <summary>
        /// Works on whatever object is passed in, not on this instance's Settings. Newtonsoft
        /// writes each public field under its own name, giving the same key layout the constructor
        /// reads back.
        /// </summary>
        public string GetJSON_String(SettingsNotification Config)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(Config);
        }
        /// <summary>
        /// Unlike the constructor, no defaults are applied. Zones missing from the JSON come back
        /// as fresh zone objects whose strings are null.
        /// </summary>
        public SettingsNotification GetJSON_Object(string JSON_Str)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<SettingsNotification>(JSON_Str);
        }
    }

    /// <summary>
    /// The field names are the JSON keys, so renaming a field silently stops that part of an
    /// existing settings file from loading.
    /// </summary>
    public class SettingsNotification
    {
        public Diagnostic_zone Diagnostic = new Diagnostic_zone();
        public Downloading_zone Downloading = new Downloading_zone();
        public EjectSD_zone EjectSD = new EjectSD_zone();
        public Error_zone Error = new Error_zone();
        public ErrorInternetConnect_zone ErrorInternetConnect = new ErrorInternetConnect_zone();
        public ErrorNetworkConnect_zone ErrorNetworkConnect = new ErrorNetworkConnect_zone();
        public IncorrectData_zone IncorrectData = new IncorrectData_zone();
        public Wait_zone Wait = new Wait_zone();
        public Logo_zone Logo = new Logo_zone();
        public NotActivate_zone NotActivate = new NotActivate_zone();
        public Subscription_zone Subscription = new Subscription_zone();
        public Success_zone Success = new Success_zone();
        public WifiHost_zone WifiHost = new WifiHost_zone();
        public NoMediaSignature_zone NoMediaSignature = new NoMediaSignature_zone();
        public IncorrectPlaylistFormat_zone IncorrectPlaylistFormat = new IncorrectPlaylistFormat_zone();
    }
    
    /// <summary>
    /// Zones with only a Default entry hold a single file name for that notification kind.
    /// </summary>
    public class Diagnostic_zone
    {
        public string Default;
    }

    public class Downloading_zone
    {
        public string Default;
    }

    public class EjectSD_zone
    {
        public string Default;
    }

    /// <summary>
    /// GetFileName reads only Default from this zone; the other entries are filled by
    /// SetDefaultSettings and the JSON but are not read in this class.
    /// </summary>
    public class Error_zone
    {
        public string Default;

        public string UpdateSD;
        public string Memory;
        public string UpdateApp;
        public string Activation;
        public string ActivationLimit;
    }

    public class ErrorInternetConnect_zone
    {
        public string Default;
    }
    public class ErrorNetworkConnect_zone
    {
        public string Default;
    }

    public class IncorrectData_zone
    {
        public string Default;
    }

    /// <summary>
    /// GetFileName uses Default as the Wait fallback; the other entries start as copies of it.
    /// </summary>
    public class Wait_zone
    {
        public string Default;

        public string Activation;
        public string Update;
        public string VideoConvert;
    }

    public class Logo_zone
    {
        public string Default;
    }

    /// <summary>
    /// Every field here is read by the NotActivate branch of GetFileName: Test replaces the
    /// requested name outside production test mode, and ActivationBig and then Default serve as
    /// fallbacks.
    /// </summary>
    public class NotActivate_zone
    {
        public string Default;
        public string ActivationBig;
        public string Test;
    }

    public class Subscription_zone
    {
        public string Default;
    }

    /// <summary>
    /// Only Default is used as the fallback for Success; the remaining entries start as copies of
    /// it in SetDefaultSettings.
    /// </summary>
    public class Success_zone
    {
        public string Default;

        public string Activation;
        public string UpdateApp;
        public string SyncNetworkSettings;
        public string SetCRM;
        public string SetPlayer;
        public string SetSpeed;
    }

    public class WifiHost_zone
    {
        public string Default;
    }
    public class NoMediaSignature_zone
    {
        public string Default;
    }
    public class IncorrectPlaylistFormat_zone
    {
        public string Default;
    }
}
