/*
 * Dispatches each message from the core server by its numeric code, reading Message.Data as UTF-8
 * text whose fields are split by ';', '\n' or ' ' depending on the command. Handlers read and
 * change shared static state of MainClass such as FlagActivationCRM, FlagWall, Mode, CMD_SYNC,
 * SettingLocal and PlayList. They reply through SendToCoreAnswerOK, SendToCoreAnswerError,
 * SendToCoreAnswerPlayer or Socket.SendSocketCommand. With FlagWall set, many commands are passed
 * to RS232Port in background tasks instead of being applied locally, and those sends are skipped
 * while RS232.FlagBuzy485CMD is set. IsInsideFolder checks client-supplied file names before files
 * are read, deleted or written.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;


using System.Threading.Tasks;


namespace CyvoLin
{
	partial class MainClass
	{
		/// <summary>
		/// Handles one incoming message, and any reply is sent from inside the matching case.
		/// Unknown codes get "Error command unknown". Codes 2001, 2008 and 2009 are accepted with
		/// no action and no reply.
		/// </summary>
		private static void OnReceivedData( RequestAnswer Message)
		{
			string str = "";													//переменная для временного хранения строки
			string str2 = "";													//переменная для временного хранения строки
			string[] names;														//временный массив строк
			int count = 0;														//переменная для счета (итератор)
			// Supplies the random 10–9999 ms delay for TimerSyncTime in cases 2205 and 4000,
			// because the upper bound of Random.Next is exclusive.
			Random rnd = new Random();

			// cmd is reused as a loop index in case 2204. That is harmless because the switch has
			// already chosen its branch.
			int cmd = Message.code;

			switch (cmd)
			{
			case 13:        //SET_WALL_CONFIGURATION

				// Mode 7 blocks this command, and it also blocks SET_MODE below. All three
				// conditions must hold before the JSON is accepted.
				if (FlagActivationCRM && (Mode != 7) && FlagWall)
				{
					try
					{
						// The payload JSON replaces MainWall.Wall and is then saved. If parsing
						// throws, Wall is left untouched. If only the save throws, the new Wall
						// stays in memory but the error reply is still sent.
						MainWall.Wall = MainWall.GetJSON_Object(Encoding.UTF8.GetString(Message.Data));
						MainWall.writeWallConfig();
						SendToCoreAnswerOK("SET_WALL_CONFIGURATION");

					}
					catch
					{
						SendToCoreAnswerError("SET_WALL_CONFIGURATION");
						Console.WriteLine("ERROR : SET_WALL_CONFIGURATION");
					}

				}
				else
				{
					SendToCoreAnswerError("SET_WALL_CONFIGURATION");
					Console.WriteLine("ERROR : SET_WALL_CONFIGURATION : ERROR Activation or Lic or FlagWall");
				}
				break;
			case 12:        //GET_WALL_STATUS
				if (FlagWall)
				{
					try
					{
						// The current wall object is serialized and returned after the
						// "GET_WALL_STATUS:" prefix.
						string DataWallStatus = MainWall.GetJSON_String(MainWall.Wall);
						SendToCoreAnswerOK("GET_WALL_STATUS:" + DataWallStatus);

					}
					catch
					{
						SendToCoreAnswerError("GET_WALL_STATUS");
						Console.WriteLine("ERROR : GET_WALL_STATUS");
					}

				}
				else
				{
					SendToCoreAnswerError("GET_WALL_STATUS");
					Console.WriteLine("ERROR : GET_WALL_STATUS : ERROR Activation or Lic or FlagWall");
				}
				break;
			case 9: //SET_CRM_CONFIGURATION
				// The payload holds three numbers, such as "0;5;0". Each field equal to zero ends
				// its licence timer and reruns CheckTimeLicence, and nonzero fields are ignored
				// here. For "0;5;0" the stop and demo timers end and CheckTimeLicence runs twice.
				// A missing or non-numeric field throws and is swallowed without a reply, but zero
				// fields handled before it stay applied.
				var StrCountTimeTemp = Encoding.UTF8.GetString(Message.Data).Split(';').ToArray();
				try
				{
					var times = Convert.ToDouble(StrCountTimeTemp[0]);
					var timesSync = Convert.ToDouble(StrCountTimeTemp[1]);
					var timesDemo = Convert.ToDouble(StrCountTimeTemp[2]);
					if (times == 0)
					{
						LicTime.SetStopTime(Convert.ToDouble(0));
						Console.WriteLine("Set StopTime END");
						CheckTimeLicence();
					}
					if (timesSync == 0)
					{
						LicTime.SetStopTimeSync(Convert.ToDouble(0));
						Console.WriteLine("Set StopTimeSync END");
						CheckTimeLicence();
					}
					if (timesDemo == 0)
					{
						LicTime.SetDemoTimeSync(Convert.ToDouble(0));
						Console.WriteLine("Set StopTimeDemo END");
						CheckTimeLicence();
					}
				}
				catch { }

				break;

			case 2206: //SET_DIAGNOSTIC

				try
				{
					// "1" turns diagnostics on and any other integer turns them off. On a single
					// device the RS232 flag is set and the playlist is switched. On a wall the
					// change goes to the players asynchronously. Non-numeric text takes the error
					// reply.
					Int32 FlagDiagnostic = Convert.ToInt32(Encoding.UTF8.GetString(Message.Data));
					if (FlagDiagnostic == 1)
					{
						if (!FlagWall)
						{
							RS232.FlagDiagnostic = true;
							DiagnosticSetPlaylist();
						}
						else
						{
							Task.Run(() => RS232Port.PI_Diagnostic_On());
						}

					}
					else
					{
						if (!FlagWall)
						{
							RS232.FlagDiagnostic = false;
							SetModePlaylist();
						}
						else
						{
							Task.Run(() => RS232Port.PI_Diagnostic_Off());
						}

					}

					SendToCoreAnswerOK("SET_DIAGNOSTIC_SCREEN");
				}
				catch
				{
					SendToCoreAnswerError("SET_DIAGNOSTIC_SCREEN");
				}
				break;

			case 2205://SYNC_TIME

				// On a wall the sync-time command goes to all players only while the 485 bus is
				// free. Otherwise it is skipped and no error is reported.
				if (FlagWall)
				{
					if (!RS232.FlagBuzy485CMD)
						Task.Run(() => RS232Port.PI_Send_Player_CMD("0", 2102, "SyncTime"));
				}
				// TIME_SYNC is reset even in Mode 0.
				TIME_SYNC = 0;

				if (Mode != 0)
				{
					// Disabling, setting a new interval and re-enabling restarts TimerSyncTime, so
					// the random delay counts from now. Mode 0 answers "SyncTime ERROR" on the OK
					// channel.
					TimerSyncTime.Enabled = false;
					TimerSyncTime.Interval = rnd.Next(10, 10000);
					TimerSyncTime.Enabled = true;
					SendToCoreAnswerOK("SyncTime OK");
				}
				else
				{
					SendToCoreAnswerOK("SyncTime ERROR");
				}
				break;

			case 2203://GET_DEVICE_ERROR

				// Builds a reply of ":"-prefixed items. Int entries of MessageErr with a known
				// CODE_CRM value get a name here, and the hardware checks below run only while I2C
				// reads succeed.
				var StrError = "";
				foreach (int err in MessageErr.OfType<int>())
				{
					switch (err)
					{
						case CODE_CRM.ERROR_JTAG:
							StrError += ":ERROR_JTAG";
							break;
						case CODE_CRM.ERROR_UPDATE_FPGA:
							StrError += ":ERROR_UPDATE_FPGA";
							break;
						case CODE_CRM.ERROR_I2C:
							StrError += ":ERROR_I2C";
							break;
						case CODE_CRM.ERROR_FPGA_KEY:
							StrError += ":ERROR_FPGA_KEY";
							break;
					}
				}
				if (!Display.ErrorI2C)
				{
					// The I2C speed is truncated to int before the difference is taken. For
					// example, RPM 1200 and rpmI2C 1150.7 give 1200 - 1150 = 50, which is reported
					// only if 50 > deviation.
					var temp_err_rpm = Engine_1.RPM - (int)Display.rpmI2C;
					if (Math.Abs(temp_err_rpm) > Engine_1.deviation)
					{
						StrError += ":DEVIATION_ENGINE_SPEED=" + temp_err_rpm;
					}
					// The threshold is inclusive, so a temperature of exactly 90 is reported.
					if (Temperature >= 90)
					{
						StrError += ":CRITICAL_TEMP=" + Temperature;
					}
					// The voltage and ray counters are read only from boards whose VersionBoard is
					// above 2.
					if (Display.VersionBoard > 0x02)
					{
						if (Display.Error_3V > 0)
						{
							StrError += ":ERROR_3V_DROPPED=" + Display.Error_3V;
						}
						if (Display.Error_5V > 0)
						{
							StrError += ":ERROR_5V_DROPPED=" + Display.Error_5V;
						}
						if (Display.Error_ray_braked > 0)
						{
							StrError += ":ERROR_RAY_BREAKED=" + Display.Error_ray_braked;
						}
					}
				}
				// Every MessageErr entry, including int codes already named above, is appended
				// again as its ToString text.
				foreach (var err in MessageErr)
				{
					StrError = StrError + ":" + err;
				}
				// Clearing after the reply text is built means each queued error is reported once,
				// in the next GET_DEVICE_ERROR answer.
				MessageErr.Clear();
				SendToCoreAnswerOK("DEVICE_ERROR" + StrError);
				break;
			case 2204://DEVICE_REG

				// Unregisters the device in this order: run the reset script, tear down the
				// service socket, delete the xsvf files, clear activation, delete the name and
				// token files, then reboot. No answer is sent to the core.
				BIN_BASH("/usr/share/welneren/core/reset-registration.sh");
				Socket.FlagSleep = true;
				try
				{
					// Any failure while stopping or disconnecting the service socket is swallowed,
					// including when ServisCRM is already null, so unregistration continues.
					ServisCRM.Thread_Stop();
					ServisCRM.Disconnect();
					ServisCRM = null;
				}
				catch { }

				var strExtFile = new string[1];
				strExtFile[0] = "xsvf";

				
				var FileList = GetFileNamesExtensions(SettingLocal.FilePathForFPGA, strExtFile);
				// Each file returned with the "xsvf" extension is passed to IMMUTABLE(false, …)
				// before File.Delete, if it still exists.
				for (cmd = 0; cmd < FileList.Length; cmd++)
				{
					var NamePath = FileList[cmd];
					if (File.Exists(SettingLocal.FilePathForFPGA + NamePath))
					{
						IMMUTABLE(false, SettingLocal.FilePathForFPGA + NamePath);
						File.Delete(SettingLocal.FilePathForFPGA + NamePath);
					}
				}

				FlagActivationCRM = false;
				SetActivationCRM();
				// Flushes after activation is cleared and the firmware files are removed, before
				// the token and name files are deleted and the device reboots.
				Fsync();
				if (File.Exists(SettingLocal.FilePathForSettings + Config.NameDev))
				{
					File.Delete(SettingLocal.FilePathForSettings + Config.NameDev);
				}
				if (File.Exists(SettingLocal.FilePathForSettings + Config.TokenFile))
				{
					File.Delete(SettingLocal.FilePathForSettings + Config.TokenFile);
				}
				rebootCTL();
				break;

			case 2022://DOWNLOAD_XSVF

				// The payload is a path handed to DownloadXSVF on a new thread. If FlagUpdateXSVF
				// is already set, no second download starts and "START_XSVF" is returned instead.
				string path_xsvf = Encoding.UTF8.GetString(Message.Data);
				if (!FlagUpdateXSVF)
				{
					var tDownloadXSVF = new Thread(DownloadXSVF);
					tDownloadXSVF.Start(path_xsvf);
					SendToCoreAnswerOK("DOWNLOAD_XSVF");
				}
				else
				{
					SendToCoreAnswerOK("START_XSVF");
				}
				break;

			case 2021://DEVICE_REBOOT

				rebootCTL();
				break;

			case 2201://DEVICE_REG_STATUS

				// The reply format is "MODE_REGISTRATION:<mode>:<release>".
				SendToCoreAnswerOK("MODE_REGISTRATION:" + ModeRegistration + ":" + SettingLocal.release);
				break;
			case 2202://SET_MODE_REGISTRATION
				{
					var tmp = new string[1];
					var name = new string[1];
					// The payload lines are token, base64 key and an optional device name. With
					// fewer than two lines, nothing is written and no reply is sent. Without a
					// third line, name[0] stays null when passed to CreateLicenceFile.
					var def = Encoding.UTF8.GetString(Message.Data).Split('\n').ToArray();

					if (def.Length > 1)
					{
						tmp[0] = def[0];
						File.WriteAllLines(SettingLocal.FilePathForSettings + Config.TokenFile, tmp);
						var srtKey = Convert.FromBase64String(def[1]);
						// The decoded key bytes are stored as a file named "key" in the settings
						// folder.
						File.WriteAllBytes(SettingLocal.FilePathForSettings + "key", srtKey);
						if (def.Length > 2)
						{
							name[0] = def[2];
							File.WriteAllLines(SettingLocal.FilePathForSettings + Config.NameDev, name);
						}
						// Flushes the token, key and name files to disk before the hostname script
						// runs and the service socket is recreated.
						Fsync();

						BIN_BASH(SettingLocal.FilePathForSetHostname);
						Socket.FlagSleep = false;
						// Builds a new service socket to replace the one DEVICE_REG set to null.
						// OnReceiveServisCRM is attached before Connect is called.
						ServisCRM = new Socket_LIB(SettingLocal.PortServis);
						ServisCRM.OnRecive += OnReceiveServisCRM;
						ServisCRM.Connect("", false);

						StartCRM();

						LicTime.CreateLicenceFile(m_tbName, name[0]);
						// ModeRegistration becomes 1 for a single device and 3 on a wall, and is
						// echoed in the same format as DEVICE_REG_STATUS.
						ModeRegistration = 1;
						if (FlagWall)
						{
							ModeRegistration = 3;
						}
						SendToCoreAnswerOK("MODE_REGISTRATION:" + ModeRegistration + ":" + SettingLocal.release);
					}
				}
				break;


			case 2020: //SET_SETTINGS
				try
				{
					// settings.txt is deleted and rewritten with one WriteLine per payload line.
					// For example, "a\nb" becomes the lines "a" and "b", each followed by a
					// newline.
					FileInfo Info = new FileInfo(SettingLocal.FilePathForSettings + "settings.txt");

					var str4 = Encoding.UTF8.GetString(Message.Data);
					string[] strArray;
					try
					{
						strArray = str4.Split('\n').ToArray();
					}
					catch
					{
						strArray = new string[1];
						strArray[0] = str4;
					}
					if (Info.Exists)
					{
						Info.Delete();
					}

					using (StreamWriter sw = Info.CreateText())
					{
						foreach (var line in strArray)
						{
							sw.WriteLine(line);
						}
						sw.Close();
					}
					// Success is answered through the player channel, and a failure to write goes
					// to the error channel.
					SendToCoreAnswerPlayer("SETTINGS OK", false);
				}
				catch
				{
					SendToCoreAnswerError("Error Save Settings");
				}
				break;

			case 2007: //GET_LOG
				// The payload is only printed to the console, and no reply is sent.
				Console.Write(Encoding.UTF8.GetString(Message.Data) + "\n");
				break;

			case 2018: //SET_MODE
				// The payload is a decimal byte, 0–255. FlagSetModeSuccess is set before SetMode
				// runs and cleared again if SetMode reports failure.
				if (Mode != 7)
				{
					try
					{

						var ModeSet = Convert.ToByte(Encoding.UTF8.GetString(Message.Data));
						FlagSetModeSuccess = true;
						if (SetMode(ModeSet))
						{
							SendToCoreAnswerOK("Mode = " + ModeSet + " Set OK");
						}
						else
						{
							SendToCoreAnswerError("Error Set Mode");
							FlagSetModeSuccess = false;
						}
						if (FlagWall)
						{
							// On a wall, modes 0 and 1 are also broadcast to every player under
							// RS232.DeviceName_Broadcast. This happens whatever the local SetMode
							// returned.
							if ((ModeSet == 0) || (ModeSet == 1))
							{
								var DeviceNameWall = new string[1];
								DeviceNameWall[0] = RS232.DeviceName_Broadcast;
								Task.Run(() => RS232Port.PI_Set_MODE(DeviceNameWall, ModeSet));

							}
						}
					}
					catch
					{
						SendToCoreAnswerError("Error Set Mode");
					}
				}
				else
				{
					SendToCoreAnswerError("Error Set Mode");
				}
				break;

			case 2016://REQUEST_FULL_DRIVE_FREE_SPACE
				// Runs the disk cleanup, with no reply.
				cleanDiskSpaceToThreshold();
				break;

			case 2017://REQUEST_DEVICE_MODE

				// The current Mode is returned as text under code 3013.
				str = Mode.ToString();
				Socket.SendSocketCommand(3013, ListName, str);
				break;

			case 2015: //GET_DRIVE_FREE_SPACE
				str = "";
				// A negative result from GetDiskFreeSpace takes the error path. There is a 200 ms
				// pause before either reply.
				long freeBytesAvailable = 0;
				freeBytesAvailable = GetDiskFreeSpace();
				Thread.Sleep(200);
				if (freeBytesAvailable >= 0)
				{
					str = freeBytesAvailable.ToString();
					Socket.SendSocketCommand(3012, ListName, str);
				}
				else
				{
					SendToCoreAnswerError("Error Get Drive Free Space");
				}
				break;

			case 4000: //CLEAR CONSOLE
				Console.Clear();
				// Clears the console, then restarts TimerSyncTime with a random delay. The restart
				// is skipped when Mode is 0 or a sync event is pending. No reply is sent.
				if ((Mode == 0) || FlagSyncEvent)
				{
					break;
				}
				TimerSyncTime.Enabled = false;
				TimerSyncTime.Interval = rnd.Next(10, 10000);
				TimerSyncTime.Enabled = true;
				break;

			case 2004: //GET_LIST_MEDIA
				// A payload of "1" asks for detailed entries. Any other value, or text that is not
				// a byte, leaves 0 and lists names only.
				int count_media = 0;
				try
				{
					count_media = Convert.ToByte(Encoding.UTF8.GetString(Message.Data));
				}
				catch { }
				try
				{
					string[] files_temp1 = Directory.GetFiles(Socket.FilePathForMedia);
					string[] media_crm = Directory.GetFiles(SettingLocal.FilePathForMediaCRM);

					// The array is sized for both folders. CRM files get the Setting.mediaCRM
					// prefix so both sets can share one list.
					names = new string[files_temp1.Length + media_crm.Length];

					if (count_media == 1)
					{
						foreach (var T in files_temp1)
						{
							names[count] = Path.GetFileName(T);
							var info = PlayList.SearchInBaseFast(SettingLocal.FilePathForMedia, names[count],
								TypeMedia.Player);
							// A detailed entry reads "name;duration;size;HASH;sign;codec", with
							// the hash upper-cased.
							names[count] = names[count] + ";" + info.duaration + ";" + info.size +
							               ";" + info.hash.ToUpper() + ";" + info.sign + ";" + info.codec;
							count++;
						}

						foreach (var T in media_crm)
						{
							names[count] = Setting.mediaCRM + Path.GetFileName(T);
							// CRM entries are looked up with the prefixed name and TypeMedia.CRM,
							// but under the same FilePathForMedia base.
							var info = PlayList.SearchInBaseFast(SettingLocal.FilePathForMedia, names[count],
								TypeMedia.CRM);
							names[count] = names[count] + ";" + info.duaration + ";" + info.size +
							               ";" + info.hash.ToUpper() + ";" + info.sign + ";" + info.codec;
							count++;
						}
					}
					else
					{
						foreach (var T in files_temp1)
						{
							names[count] = Path.GetFileName(T);
							count++;
						}

						foreach (var T in media_crm)
						{
							names[count] = Setting.mediaCRM + Path.GetFileName(T);
							count++;
						}
					}
					// Entries are sent joined by "\n" under code 3004. Any exception, such as a
					// missing folder, is only logged and no reply is sent.
					Socket.SendSocketCommand(3004, ListName, string.Join("\n", names));
				}
				catch { Console.WriteLine("Error read " + SettingLocal.FilePathForMediaCRM); }
				break;

			case 2005:
				try
				{
					if (FlagActivationCRM)
					{
						var s = Encoding.UTF8.GetString(Message.Data);
						// Deletes the media files listed one per line. Each name must stay inside
						// the media folder and exist. A name that is in the active play list is
						// refused. Every file gets its own reply, and Fsync runs once after all of
						// them.
						names = s.Split('\n').ToArray();
						bool accessFile = true;
						foreach (var filename in names)
						{
							// Reset for each file, so one refused file does not block the next.
							accessFile = true;
							if (IsInsideFolder(Socket.FilePathForMedia, filename) && File.Exists(Socket.FilePathForMedia + filename))
							{
								if (CyvoLin.PlayList.ListForPlay != null)
								{
									for (count = 0; count < CyvoLin.PlayList.ListForPlay.Length; count++)
									{
										// One error is sent for each matching play-list entry, so
										// a file listed twice in ListForPlay produces two errors.
										if (CyvoLin.PlayList.ListForPlay[count].Name == filename)
										{
											SendToCoreAnswerError("ERROR_DELETE_ACTIVE_FILE\n" + filename + "\n");
											accessFile = false;
										}
									}
								}

								if (accessFile)
								{
									File.Delete(Socket.FilePathForMedia + filename);
									// The database row is removed by name after the file, using
									// the shared Table_Media record as the key holder.
									DB_Media.Table_Media.name = filename;
									DB_Media.Delete(sqTableName.media);
									SendToCoreAnswerOK(filename + "\nDelete OK");
								}
							}
							else
							{
								SendToCoreAnswerError(filename + "\nFile does not exist");
							}
						}
						Fsync();
					}
					else
					{
						var str5 = "NotActivation";
						SendToCoreAnswerPlayer("ERROR_MODE\n" + str5, true);
					}
				}
				catch (Exception tt)
				{
					Console.WriteLine(tt.ToString());
				}
				break;

			case 2006: //GET_MEDIA
				if (FlagActivationCRM)
				{
					var s = Encoding.UTF8.GetString(Message.Data);
					names = s.Split('\n').ToArray();
					foreach (var filename in names)
					{
						// Each listed media file that exists inside the media folder is streamed
						// back. Each other name gets its own error.
						if (IsInsideFolder(Socket.FilePathForMedia, filename) && File.Exists(Socket.FilePathForMedia + filename))
						{
							Socket.SendSocketFile(filename);
						}
						else
						{
							SendToCoreAnswerError(filename + "\nFile does not exist");
						}
					}
				}
				else
				{
					var str5 = "NotActivation";
					SendToCoreAnswerPlayer("ERROR_MODE\n" + str5, true);
				}
				break;

			case 2010:
				if (FlagActivationCRM)
				{
					var s = Encoding.UTF8.GetString(Message.Data);
					names = s.Split('\n').ToArray();
					foreach (var filename in names)
					{
						// Deletes each listed playlist. Only containment is checked here, and the
						// reply text comes from DellPlayList.
						if (IsInsideFolder(Socket.FilePathForPlaylist, filename))
						{
							str = PlayList.DellPlayList(filename, Socket.FilePathForPlaylist);
							SendToCoreAnswerOK(str);
						}
						else
						{
							SendToCoreAnswerError(filename + "\nFile does not exist");
						}
					}
				}
				else
				{
					var str5 = "NotActivation";
					SendToCoreAnswerPlayer("ERROR_MODE\n" + str5, true);
				}
				break;

			case 2012: //GET_PLAYLIST
				if (FlagActivationCRM)
				{
					var s = Encoding.UTF8.GetString(Message.Data);
					names = s.Split('\n').ToArray();
					foreach (var filename in names)
					{
						// Like GET_MEDIA, but for playlist files, which are sent through
						// SendSocketFile2.
						if (IsInsideFolder(Socket.FilePathForPlaylist, filename) && File.Exists(Socket.FilePathForPlaylist + filename))
						{
							Socket.SendSocketFile2(filename);
						}
						else
						{
							SendToCoreAnswerError(filename + "\nFile does not exist");
						}
					}
				}
				else
				{
					var str5 = "NotActivation";
					SendToCoreAnswerPlayer("ERROR_MODE\n" + str5, true);
				}
				break;

			case 2011: //GET_PLAYLISTS_LIST
				// The array is reused in place, with count moving in step with the foreach. Each
				// name is suffixed ":1" when it is the current playlist and ":0" otherwise, for
				// example "a:0\nmain:1".
				names = Directory.GetFiles(Socket.FilePathForPlaylist);
				count = 0;
				foreach (var p in names)
				{
					names[count] = Path.GetFileName(names[count]);
					if (names[count] == SettingLocal.PlaylistName)
					{
						names[count] = names[count] + ":1";
					}
					else
					{
						names[count] = names[count] + ":0";
					}

					count++;
				}
				Socket.SendSocketCommand(3011, ListName, string.Join("\n", names));
				break;

			case 2014: //PLAY_LIST
				// RAM cleanup starts before any check. While FlagSDCard is set the case exits with
				// no reply.
				Task.Run(() => ClearRAM_MEMORY(2000));
				if (FlagSDCard)
				{
					break;
				}
				if (FlagActivationCRM)
				{
					if (Mode == 1)
					{
						str2 = Encoding.UTF8.GetString(Message.Data);
						// The payload is "name[;time[;target]]". On a wall, an invalid or missing
						// time becomes 0.
						var StrCmd = Encoding.UTF8.GetString(Message.Data).Split(';').ToArray();
						if (FlagWall)
						{
							int TimeForSync = 0;
							try
							{
								TimeForSync = Convert.ToInt32(StrCmd[1]);
							}
							catch
							{
								TimeForSync = 0;
							}

							if (StrCmd.Length > 2)
							{
								// Target "0" or "" keeps the playlist name locally. An empty
								// target also starts it on this unit before the command goes to
								// the players with CMD_SYNC.code 2014.
								if ((StrCmd[2] == "0") || (StrCmd[2] == ""))
								{
									SettingLocal.PlaylistName = StrCmd[0];
									if (StrCmd[2] == "")
									{
										if (IsInsideFolder(SettingLocal.FilePathForPlaylist, StrCmd[0]) && PlayList.SetPlayList(StrCmd[0], SettingLocal.FilePathForPlaylist, SettingLocal.FilePathForMedia, VLC, true))
										{
											// The count is the last index of the play list, so 5
											// items give 4. VLC is told to go to the first entry,
											// and there is a 500 ms wait before the display is
											// turned on.
											CountMediaPlay = CyvoLin.PlayList.ListForPlay.Length - 1;
											VLC.Send("goto 1");
											Thread.Sleep(500);
											SettingLocal.PlaylistName = StrCmd[0];
											Display.Display_OFF = false;
											Display.BlinkOn();
											Task.Run(() => ClearRAM_MEMORY(2000));
										}
										else
										{
											// Falls back to the default logo when the name leaves
											// the playlist folder or SetPlayList fails.
											PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,
												Notification.GetFileName(SettingLocal.FilePathForLogo,
													Notification.Settings.Logo.Default, NotificationType.Default));
										}
									}
									if (!RS232.FlagBuzy485CMD)
									{
										CMD_SYNC.code = 2014;
										CMD_SYNC.data = "";
										Task.Run(() => RS232Port.PI_Send_Player_CMD(StrCmd[2], 2014, StrCmd[0], TimeForSync));
									}
								}
								else if (!RS232.FlagBuzy485CMD)
								{
									// Any other target is only forwarded. CMD_SYNC.code 0 marks
									// that nothing is scheduled locally.
									CMD_SYNC.code = 0;
									CMD_SYNC.data = "";
									Task.Run(() => RS232Port.PI_Send_Player_CMD(StrCmd[2], 2014, StrCmd[0], TimeForSync));
								}
							}
							else
							{
								// Without a target field, the playlist goes to all players as "0"
								// and is saved as the persistent PlaylistName.
								if (!RS232.FlagBuzy485CMD)
								{
									CMD_SYNC.code = 2014;
									CMD_SYNC.data = "";
									Task.Run(() => RS232Port.PI_Send_Player_CMD("0", 2014, StrCmd[0], TimeForSync));
								}
								SettingLocal.PlaylistName = StrCmd[0];
								SettingLocal.SaveSettingLocal("PlaylistName", StrCmd[0]);
							}
						}
						else if (StrCmd.Length > 1)
						{
							// A single device with a time field schedules the playlist through
							// CMD_SYNC instead of playing it now. If the time cannot be parsed,
							// the code is set to 0 while data keeps the name.
							str2 = StrCmd[0];
							try
							{
								CMD_SYNC.code = 2014;
								CMD_SYNC.data = StrCmd[0];
								CMD_SYNC.Time = Convert.ToInt64(StrCmd[1]);
							}
							catch
							{
								CMD_SYNC.code = 0;
							}
							SettingLocal.PlaylistName = StrCmd[0];
							SettingLocal.SaveSettingLocal("PlaylistName", StrCmd[0]);
						}

						// Only a single-field payload on a single device plays immediately. str2
						// then holds the whole payload, which is the name.
						if ((StrCmd.Length == 1) && !FlagWall)
						{
							if (IsInsideFolder(SettingLocal.FilePathForPlaylist, str2) && PlayList.SetPlayList(str2, SettingLocal.FilePathForPlaylist, SettingLocal.FilePathForMedia, VLC, true))
							{
								CountMediaPlay = CyvoLin.PlayList.ListForPlay.Length - 1;
								VLC.Send("goto 1");
								SettingLocal.PlaylistName = str2;
								Thread.Sleep(500);
								Display.Display_OFF = false;
								Display.BlinkOn();
								Task.Run(() => ClearRAM_MEMORY(2000));
							}
							else
							{
								PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,
									Notification.GetFileName(SettingLocal.FilePathForLogo,
										Notification.Settings.Logo.Default, NotificationType.Default));
							}
						}
						// The OK reply is sent whenever the device is activated and in Mode 1,
						// even after a fallback to the logo.
						SendToCoreAnswerPlayer("PLAYLIST_SET OK", false);
					}
					else
					{
						var str5 = " Mode " + GetModeStr();
						SendToCoreAnswerPlayer("ERROR_MODE\n" + str5, true);
					}
				}
				else
				{
					var str5 = "NotActivation";
					SendToCoreAnswerPlayer("ERROR_MODE\n" + str5, true);
				}
				break;

			case 2102: //SET_CMD_VLC
				Task.Run(() => ClearRAM_MEMORY(2000));
				if (FlagActivationCRM)
				{
					if (Mode == 1)
					{
						string[] VlCCMD;
						var VlcAnswer = Encoding.UTF8.GetString(Message.Data);
						try
						{
							// The payload is "command[;time[;target]]". On a wall, CMD_SYNC is set
							// to 2102 only while the 485 bus is free.
							VlCCMD = VlcAnswer.Split(';').ToArray();

							if (FlagWall)
							{
								int TimeForSync = 0;
								try
								{
									TimeForSync = Convert.ToInt32(VlCCMD[1]);
								}
								catch
								{
									TimeForSync = 0;
								}

								if (!RS232.FlagBuzy485CMD)
								{
									CMD_SYNC.code = 2102;
									CMD_SYNC.data = "";
								}

								var tVlCCMD = VlCCMD[0].Split(' ').ToArray();
								switch (tVlCCMD[0])
								{
									case "volup":
										VLC.Send(VlCCMD[0]);
										try
										{
											// Each volume step changes the stored volume by 13,
											// with clamping. For example, 200 with "volup 2" gives
											// 226, or maxVolume if that is lower. These two
											// commands go only to the local VLC, not to the
											// players.
											SettingLocal.Volume = SettingLocal.Volume + (Convert.ToInt32(tVlCCMD[1]) * 13);
											if (SettingLocal.Volume > SettingLocal.maxVolume) SettingLocal.Volume = SettingLocal.maxVolume;
											SettingLocal.SaveSettingLocal("Volume", SettingLocal.Volume.ToString());
										}
										catch { }
										break;
									case "voldown":
										VLC.Send(VlCCMD[0]);
										try
										{
											SettingLocal.Volume = SettingLocal.Volume - (Convert.ToInt32(tVlCCMD[1]) * 13);
											if (SettingLocal.Volume < SettingLocal.minVolume) SettingLocal.Volume = SettingLocal.minVolume;
											SettingLocal.SaveSettingLocal("Volume", SettingLocal.Volume.ToString());
										}
										catch { }
										break;
									default:
										if (!RS232.FlagBuzy485CMD)
										{
											// Other commands go to the named target. An empty
											// target becomes "0", and a missing third field throws
											// into the catch below.
											if (VlCCMD[2] == "")
											{
												Task.Run(() => RS232Port.PI_Send_Player_CMD("0", 2102, VlCCMD[0], TimeForSync));

											}
											else
											{
												Task.Run(() => RS232Port.PI_Send_Player_CMD(VlCCMD[2], 2102, VlCCMD[0], TimeForSync));
											}

										}
										break;
								}
							}
							else
							{
								// On a single device, the command is scheduled for the time in
								// field 1. With a single-field payload, reading field 1 throws,
								// and the catch sets code 0 and leaves one empty element.
								CMD_SYNC.code = 2102;
								CMD_SYNC.data = VlCCMD[0];
								CMD_SYNC.Time = Convert.ToInt64(VlCCMD[1]);
							}
						}
						catch
						{
							VlCCMD = new string[1];
							VlCCMD[0] = "";
							CMD_SYNC.code = 0;
						}
						// Commands are sent to VLC at once only on a single device when nothing
						// was scheduled. The whole payload text is sent, and the first word
						// decides the display change.
						if ((VlCCMD.Length <= 1) && (CMD_SYNC.code == 0) && !FlagWall)
						{
							VlCCMD = VlcAnswer.Split(' ').ToArray();
							if (VLC.Send(VlcAnswer))
							{
								Task.Run(() => ClearRAM_MEMORY(2000));
								switch (VlCCMD[0])
								{
									case "play":
										Display.Display_OFF = false;
										Display.BlinkOn();
										break;
									case "stop":
										CyvoLin.PlayList.ActivMedia = "0";
										Display.BlinkOff();
										break;
								}
								SendToCoreAnswerPlayer("PLAYER_CMD OK", false);
							}
							else
							{
								SendToCoreAnswerPlayer("ERROR_CMD", true);
							}
						}
						else
						{
							// Scheduled or forwarded commands are acknowledged without waiting for
							// their execution.
							SendToCoreAnswerPlayer("PLAYER_CMD OK", false);
						}

					}
					else
					{
						var str5 = " Mode " + GetModeStr();
						SendToCoreAnswerPlayer("ERROR_MODE\n" + str5, true);
					}
				}
				else
				{
					var str5 = "NotActivation";
					SendToCoreAnswerPlayer("ERROR_MODE\n" + str5, true);
				}

				break;

			case 3003: //PASSWORD_MISMATCH
				// Answers a password mismatch on the player channel with the error flag set.
				SendToCoreAnswerPlayer("You do not have a license for this command!", true);
				break;

			case 2002: //GET_MEDIA_RESOLUTION
				str = Encoding.UTF8.GetString(Message.Data);
				// Looks up the media record by its bare file name, and sends no reply from this
				// case.
				PlayList.SearchInBase(SettingLocal.FilePathForMedia, Path.GetFileName(str), TypeMedia.Player);
				break;

			case 2023: //REQUEST_GROUP_FILE
				if (FlagActivationCRM)
				{
					var name = Encoding.UTF8.GetString(Message.Data);
					var alldata = "";
					// "_ALL" joins every playlist: its name, then "\n" entries of
					// "name;duration;len", with each playlist ending in "\r". Any other name
					// returns that name line, with entries only when it stays inside the folder.
					// The result is sent under code 3014.
					if (name == "_ALL")
					{
						names = Directory.GetFiles(Socket.FilePathForPlaylist);
						count = 0;
						foreach (string T in names)
						{
							var Tnames = Path.GetFileName(T);
							PlayList.ListForSave = PlayList.GetPlaylist(SettingLocal.FilePathForPlaylist + Tnames, Socket.FilePathForMedia, false);
							alldata += Tnames;
							for (int i = 0; i < PlayList.ListForSave.Length; i++)
							{
								alldata = alldata + "\n" + PlayList.ListForSave[i].Name;
								alldata = alldata + ";" + PlayList.ListForSave[i].Duration;
								alldata = alldata + ";" + PlayList.ListForSave[i].len;
							}
							alldata += "\r";
						}
					}
					else
					{
						alldata = name;
						if (IsInsideFolder(SettingLocal.FilePathForPlaylist, name))
						{
							PlayList.ListForSave = PlayList.GetPlaylist(SettingLocal.FilePathForPlaylist + name, Socket.FilePathForMedia, false);
							for (int i = 0; i < PlayList.ListForSave.Length; i++)
							{
								alldata = alldata + "\n" + PlayList.ListForSave[i].Name;
								alldata = alldata + ";" + PlayList.ListForSave[i].Duration;
								alldata = alldata + ";" + PlayList.ListForSave[i].len;
							}
						}
					}
					Socket.SendSocketCommand(3014, ListName, alldata);
				}
				else
				{
					var str5 = "NotActivation";
					SendToCoreAnswerPlayer("ERROR_MODE\n" + str5, true);
				}
				break;

			case 2024: //SAVE_LIST_PLAYER
				if (FlagActivationCRM)
				{
					try
					{
						// The first line is the playlist name, and each next line "name;duration"
						// becomes a video entry. For example, "main\na.mp4;30\nb.mp4;15" gives two
						// entries. An empty line, including one left by a trailing newline, has no
						// second field and makes the whole save fail.
						var strArray_temp = Encoding.UTF8.GetString(Message.Data).Split('\n');
						var ListPlayName = strArray_temp[0];
						PlayList.ListForSave = new PlayList.ListPlay[strArray_temp.Length - 1];
						for (var e = 1; e < strArray_temp.Length; e++)
						{
							names = strArray_temp[e].Split(';').ToArray();
							PlayList.ListForSave[e - 1].Name = names[0];
							PlayList.ListForSave[e - 1].Duration = Convert.ToInt32(names[1]);
							PlayList.ListForSave[e - 1].type = "video";
						}

						// ListForSave is filled before the folder check, but a name outside the
						// folder is not saved.
						if (IsInsideFolder(SettingLocal.FilePathForPlaylist, ListPlayName))
						{
							PlayList.SavePlayList(SettingLocal.FilePathForPlaylist + ListPlayName);

							SendToCoreAnswerPlayer("PLAYLIST_SEND OK", false);
						}
						else
						{
							SendToCoreAnswerPlayer("PLAYLIST_SEND ERROR", false);
						}
					}
					catch
					{
						SendToCoreAnswerPlayer("PLAYLIST_SEND ERROR", false);
					}
				}
				else
				{
					var str5 = "NotActivation";
					SendToCoreAnswerPlayer("ERROR_MODE\n" + str5, true);
				}
				break;

			case 2019: //GET_VERSION
				SendToCoreAnswerOK("VER 0.69.49");
				break;

			case 2200:  //CMD_I2C
				try
				{
					// The first word picks the subcommand and the rest are arguments. Any parse or
					// index failure answers "Error command" plus the payload. Unknown subcommands
					// get no reply.
					str = Encoding.UTF8.GetString(Message.Data);
					var cmdI2C = str.Split(' ').ToArray();

					switch (cmdI2C[0])
					{
						case "rBrightness":
							Display.ReadBrightnessDisplay();
							SendToCoreAnswerPlayer("I2C " + cmdI2C[0] + " " + Display.R + " " + Display.G + " " + Display.B, false);
							break;

						case "wBrightness":
							// In Mode 2 the test timer is stopped and the second brightness
							// routine is used.
							if (Mode == 2)
							{
								TimerTestMode.Enabled = false;
								Display.InitBrightnessDisplay2(Convert.ToByte(cmdI2C[1]), Convert.ToByte(cmdI2C[2]), Convert.ToByte(cmdI2C[3]));
							}
							else
							{
								Display.InitBrightnessDisplay(Convert.ToByte(cmdI2C[1]), Convert.ToByte(cmdI2C[2]), Convert.ToByte(cmdI2C[3]));

							}
							SendToCoreAnswerPlayer("I2C " + cmdI2C[0] + " OK", false);
							if (SettingLocal.Brightness != -1)
							{
								// A manual colour write stores Brightness as -1, and this is saved
								// only when the value changes.
								SettingLocal.Brightness = -1;
								SettingLocal.SaveSettingLocal("Brightness", Convert.ToString(SettingLocal.Brightness));
							}
							try
							{
								if (FlagWall)
								{
									// On a wall the same colour goes to the players. Any
									// conversion error there is only logged, because the OK has
									// already been sent.
									Task.Run(() => RS232Port.PI_SetBrightness(
										Convert.ToByte(cmdI2C[1]),
										Convert.ToByte(cmdI2C[2]),
										Convert.ToByte(cmdI2C[3])));
									Console.WriteLine(@"Set Color OK");
								}
							}
							catch
							{
								Console.WriteLine(@"Error Set Color");
							}

							break;

						case "wOnOff":
							Display.OnOff();
							SendToCoreAnswerPlayer("I2C " + cmdI2C[0] + " OK", false);
							break;

						case "rConfiguration":
							var conf = Display.ReadConfiguration();
							var value = new ushort[2];
							value[0] = BitConverter.ToUInt16(conf, 0);
							value[1] = BitConverter.ToUInt16(conf, 2);

							string WLAN_level = "";
							string START_WIRELESS = "/proc/net/wireless";
							if (File.Exists(START_WIRELESS))
							{
								try
								{
									// The third line of the Linux /proc/net/wireless file is the
									// first interface row. For example, "wlan0: 0000   70.  -40.
									// -256" split on '.' gives "  -40" as the second piece, and
									// Substring(2) leaves "-40".
									var split1 = File.ReadAllLines(START_WIRELESS)[2].Split('.').ToArray();
									WLAN_level = split1[1].Substring(2);
								}
								catch
								{
									WLAN_level = "";
								}
							}
							
							// The reply holds sector, rpm to one decimal place, angle, temperature
							// and WLAN level, separated by spaces.
							SendToCoreAnswerPlayer("I2C " + cmdI2C[0] + " " + I2C_Display.Sector + " " + Display.rpmI2C.ToString("0.0") +
							                       " " + Display.Angle + " " + Temperature + " " + WLAN_level , false);
							if (cmdI2C.Length > 1)
							{
								try
								{
									// This optional argument acts only on a device that is not
									// activated. -1 ends the production test. A value different
									// from TimeForTest stores it and resets the test counter. Both
									// show the activation notice, and an equal value changes
									// nothing.
									var ITFC = Convert.ToInt32(cmdI2C[1]);
									if (!FlagActivationCRM)
									{
										if (ITFC == -1)
										{
											SettingLocal.CountTimeTest = 0;
											SettingLocal.ProductionTest = false;
											SettingLocal.SaveSettingLocal("ProductionTest", SettingLocal.ProductionTest.ToString());
											SettingLocal.SaveSettingLocal("CountTimeTest", SettingLocal.CountTimeTest.ToString());
											Task.Run(() => PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,
                                                    Notification.GetFileName(SettingLocal.FilePathForLogo, 
                                                        Notification.Settings.NotActivate.ActivationBig, 
                                                        NotificationType.NotActivate)));
                                        }
										else if (SettingLocal.TimeForTest != ITFC)
										{
											SettingLocal.CountTimeTest = 0;
											SettingLocal.SaveSettingLocal("CountTimeTest", SettingLocal.CountTimeTest.ToString());
											SettingLocal.TimeForTest = ITFC;
											SettingLocal.SaveSettingLocal("TimeForTest", SettingLocal.TimeForTest.ToString());
											SettingLocal.ProductionTest = false;
											SettingLocal.SaveSettingLocal("ProductionTest",
												SettingLocal.ProductionTest.ToString());
											Task.Run(() => PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,
                                                Notification.GetFileName(SettingLocal.FilePathForLogo,
                                                    Notification.Settings.NotActivate.ActivationBig,
                                                    NotificationType.NotActivate)));
                                        }
									}
								}
								catch { }

							}

							break;

						case "wRotation":
							// The angle is parsed first, so a bad number fails before anything is
							// applied. A single device sets the absolute angle. A wall sends it to
							// the player named in the third argument.
							var Rot = Convert.ToInt32(cmdI2C[1]);
							if (FlagWall)
							{
								Task.Run(() => RS232Port.PI_Set_Diff_Angle(cmdI2C[2], Convert.ToInt32(cmdI2C[1])));
							}
							else
							{
								Display.Rotation(Rot);
							}
							SendToCoreAnswerPlayer("I2C " + cmdI2C[0] + " OK", false);
							break;
						case "wRotationF":
							// A relative turn. For example, a local Angle of 90 and an argument of
							// -5 give 85. On a wall only the delta is sent.
							var RotF = Display.Angle + Convert.ToInt32(cmdI2C[1]);
							if (FlagWall)
							{
								Task.Run(() => RS232Port.PI_Set_Diff_AngleF(cmdI2C[2], Convert.ToInt32(cmdI2C[1])));
							}
							else
							{
								Display.Rotation(RotF);
							}
							SendToCoreAnswerPlayer("I2C " + cmdI2C[0] + " OK", false);
							break;

						case "wIdentification":
							// "1" turns the identification LED on, and any other number turns it
							// off.
							if (Convert.ToInt32(cmdI2C[1]) == 1)
							{
								Display.IdentificatorLed_ON();
							}
							else
							{
								Display.IdentificatorLed_OFF();
							}
							SendToCoreAnswerPlayer("I2C " + cmdI2C[0] + " OK", false);
							break;

						case "rRayOn":
							var value2 = Display.ReadRayOn();
							SendToCoreAnswerPlayer("I2C " + cmdI2C[0] + " " + value2, false);
							break;

						case "wRayOn":
							// The argument must fit a byte, and is echoed back in the OK reply.
							Display.WriteRayOn(Convert.ToByte(cmdI2C[1]));
							SendToCoreAnswerPlayer("I2C " + cmdI2C[0] + " " + cmdI2C[1] + " OK", false);
							break;

					}

				}
				catch (Exception)
				{
					SendToCoreAnswerPlayer("Error command" + str, true);
				}

				break;

			case 2207:  //CMD_PI
				// Works only on a wall, and sends no reply on success, on a non-wall device or for
				// an unknown word.
				if (FlagWall)
				{
					try
					{
						str = Encoding.UTF8.GetString(Message.Data);
						var cmdPI = str.Split(' ').ToArray();

						switch (cmdPI[0])
						{
							case "MotorOn":
								Task.Run(() => RS232Port.PI_Motor_On());
								break;
							case "MotorOff":
								Task.Run(() => RS232Port.PI_Motor_Off());
								break;
							case "PowerOn":
								Task.Run(() => RS232Port.PI_Power_On());
								break;
							case "PowerOff":
								Task.Run(() => RS232Port.PI_Power_Off());
								break;
						}
					}
					catch (Exception)
					{
						SendToCoreAnswerPlayer("Error command" + str, true);
					}
				}
				break;

			case 2001:
				break;

			case 2008:
				break;

			case 2009:
				break;

			default:
				SendToCoreAnswerPlayer("Error command unknown", true);
				break;
			}

			// Echoes the message text after every case that finishes normally, including those
			// that leave early with no reply.
			Console.Write(Message.message + "\n");
		}

		/// <summary>
		/// Returns true only when folder + name resolves to a path strictly inside folder. For
		/// example, "/media/" with "a.mp4" gives "/media/a.mp4", which is accepted, while "../x"
		/// gives "/x", which is rejected. An empty or null name resolves to the folder itself and
		/// fails the length test.
		/// </summary>
		private static bool IsInsideFolder(string folder, string name)
		{
			try
			{
				var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
				// Adding the separator stops "/mediaX/…" from passing as inside "/media".
				if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					baseFull += Path.DirectorySeparatorChar;
				}
				// The name is joined by plain concatenation, so a folder without a trailing
				// separator makes every name fail the prefix test.
				var full = Path.GetFullPath((folder ?? "") + name);
				// The comparison is ordinal, which makes it case-sensitive.
				return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.Ordinal);
			}
			catch
			{
				// Paths that GetFullPath cannot resolve count as outside.
				return false;
			}
		}
	}
}
