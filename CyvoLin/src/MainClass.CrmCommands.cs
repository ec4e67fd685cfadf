/*
 * Handles text messages from the CRM service connection. Each newline-separated line is
 * deserialized into an ErrorWarningCRM, and its numeric code picks an action: rebuilding the
 * notification clips queued in VLC, changing display, licence, brightness, volume or mode
 * settings, forwarding commands to wall devices through RS232Port on background tasks, or
 * answering through SendCRM_ErrorWarning. The whole strings "CONNECTED" and "DISCONNECTED" are
 * handled apart from the loop: the first enables the CRM timers and flushes the queued outgoing
 * data, the second stops the timers and calls StartCRM again. Most branches read and write static
 * MainClass state (Mode, FlagWall, FlagActivationCRM, FlagLoading, CMD_SYNC). On a standalone
 * device, some player commands are only stored in CMD_SYNC with a time instead of being sent to
 * VLC at once. IsPathInFolder checks media names received from the CRM before any file is played.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;
using System.Drawing;
using System.Data.SqlClient;

using System.Xml.Serialization;
using System.Linq;

namespace CyvoLin
{
	partial class MainClass
	{
		/// <summary>
		/// Runs on each message from the CRM connection and replies, where a command expects it,
		/// through SendCRM_ErrorWarning with "cmd" and the same code. Several branches use return
		/// instead of break, and those end the whole method, so any later lines of the same message
		/// are then left unprocessed.
		/// </summary>
		private static void OnReceiveServisCRM(string Message)
		{
			// MessageS starts as one empty line, so if the split below throws, the first-line
			// check fails and no command is dispatched.
			string[] MessageS = new string[1];
			MessageS[0] = "";
			try
			{
				// One message can carry several commands, one per line, and they run in order.
				// Only the first line is compared with the control words below.
				MessageS = Message.Split('\n').ToArray();
			}
			catch
			{ }
			// A message whose first line is empty or a control word skips dispatch entirely. The
			// control words themselves are matched against the whole message after the loop.
			if ((MessageS[0] != "")&&(MessageS[0] != "DISCONNECTED")&&(MessageS[0] != "CONNECTED"))
			{
				foreach (string MSG in MessageS)
				{
					// Each line has its own try, and the catch after the switch is empty. A line
					// that fails to deserialize, or a case that throws outside its own catch, is
					// dropped silently and the next line runs.
					try
					{
						ErrorWarningCRM CRMMessage = new ErrorWarningCRM();
						CRMMessage = (ErrorWarningCRM)CRMMessage.DeSerialization(MSG);
						// Value and NameCmd are scratch arrays that many cases reuse: Value for
						// the ';'-separated fields of CRMMessage.value, and NameCmd for the list
						// of wall device names a command targets.
						string[] Value = new string[1];
						string[] NameCmd = new string[1];
						switch (CRMMessage.code)
						{
							//deviceDead
							case 4026:
								// The status cases 4026, 4004, 4003 and 4002 all rebuild the VLC
								// queue from scratch: "clear", then one "add" per notification
								// file that File.Exists finds under FilePathForLogo, then "goto
								// 1". Notification.GetFileName picks the file name from the
								// notification setting and type.
								FlagLoading = false;
								VLC.Send("clear");
								if (System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Subscription.Default,NotificationType.Default)))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Subscription.Default,NotificationType.Default));
								}
								// The activation-required clip is queued second, and only while
								// FlagActivationCRM is false. After an activation success it is no
								// longer added.
								if ((FlagActivationCRM == false)&&(System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.NotActivate.ActivationBig,NotificationType.NotActivate))))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.NotActivate.ActivationBig,NotificationType.NotActivate));
								}
								// "goto 1" jumps to the first added entry, so the case-specific
								// notice plays before the activation or subscription clips.
								VLC.Send("goto 1");
								// Blocks this handler for 100 ms between the player command and
								// the display calls. The same pause follows every "goto 1" in the
								// status cases.
								Thread.Sleep(100);
								Display.Display_OFF = false;
								Display.BlinkOn();
								// The memory cleanup runs on the thread pool, so the receive
								// handler does not wait for its 2000 argument to play out.
								Task.Run(() =>
								{
									MainClass.ClearRAM_MEMORY(2000);
								});
								break;
							//deviceExpired
							case 4004:
								// Expired device: queue order is the IncorrectData notice, then
								// the activation clip if not activated, then the subscription
								// notice when Mode is 7. Each entry is skipped if its file is
								// absent.
								FlagLoading = false;
								VLC.Send("clear");
								if (System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.IncorrectData.Default,NotificationType.Default)))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.IncorrectData.Default,NotificationType.Default));
								}
								if ((FlagActivationCRM == false)&&(System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.NotActivate.ActivationBig,NotificationType.NotActivate))))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.NotActivate.ActivationBig,NotificationType.NotActivate));
								}
								if ((Mode == 7)&&(System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Subscription.Default,NotificationType.Default))))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Subscription.Default,NotificationType.Default));
								}
								VLC.Send("goto 1");
								Thread.Sleep(100);
								Display.Display_OFF = false;
								Display.BlinkOn();
								Task.Run(() =>
								{
									MainClass.ClearRAM_MEMORY(2000);
								});
								break;
							//ERROR INTERNET CONNECT
							case 4003:
								// Internet error: same three-slot queue as the expired case, with
								// the ErrorInternetConnect notice first.
								FlagLoading = false;
								VLC.Send("clear");
								if (System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.ErrorInternetConnect.Default,NotificationType.Default)))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.ErrorInternetConnect.Default,NotificationType.Default));
								}
								if ((FlagActivationCRM == false)&&(System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.NotActivate.ActivationBig,NotificationType.NotActivate))))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.NotActivate.ActivationBig,NotificationType.NotActivate));
								}
								if ((Mode == 7)&&(System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Subscription.Default,NotificationType.Default))))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Subscription.Default,NotificationType.Default));
								}
								VLC.Send("goto 1");
								Thread.Sleep(100);
								Display.Display_OFF = false;
								Display.BlinkOn();
								// The flag lets repeated 4003 messages add only one
								// "ERROR_INTERNET_CONNECT" entry (with the value appended) to
								// MessageErr. Nothing in this method clears the flag again.
								if (!FlagAdd_ERROR_INTERNET_CONNECT)
								{
									MessageErr.Add("ERROR_INTERNET_CONNECT"+CRMMessage.value);
									FlagAdd_ERROR_INTERNET_CONNECT = true;
								}
								Task.Run(() =>
								{
									MainClass.ClearRAM_MEMORY(2000);
								});
								break;
							//ERROR NETWORK CONNECT
							case 4002:
								// Network error: same three-slot queue, with the
								// ErrorNetworkConnect notice first.
								FlagLoading = false;
								VLC.Send("clear");
								if (System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.ErrorNetworkConnect.Default,NotificationType.Default)))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.ErrorNetworkConnect.Default,NotificationType.Default));
								}
								if ((FlagActivationCRM == false)&&(System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.NotActivate.ActivationBig,NotificationType.NotActivate))))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.NotActivate.ActivationBig,NotificationType.NotActivate));
								}
								if ((Mode == 7)&&(System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Subscription.Default,NotificationType.Default))))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Subscription.Default,NotificationType.Default));
								}
								VLC.Send("goto 1");
								Thread.Sleep(100);
								Display.Display_OFF = false;
								Display.BlinkOn();
								Task.Run(() =>
								{
									MainClass.ClearRAM_MEMORY(2000);
								});
								break;
							//deviceOK
							case 4001:
								// Activation success: the flag is set and persisted through
								// SetActivationCRM before the playlist is rebuilt, so later checks
								// in this and subsequent lines already see the device as
								// activated.
								FlagActivationCRM = true;
								SetActivationCRM();
								FlagLoading = false;
								// Mode 7 changes to Mode 3 only when Display.WIFI_HOST() reports
								// true. Otherwise Mode stays 7.
								if ((Mode == 7)&&(Display.WIFI_HOST()))
								{
									Mode = 3;
								}
								VLC.Send("clear");
								// Queue order is the activation-success clip, then the Wi-Fi host
								// notice when WIFI_HOST() is true.
								if (System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.Activation,NotificationType.Success)))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.Activation,NotificationType.Success));
								}
								if ((Display.WIFI_HOST())&&(System.IO.File.Exists(SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.WifiHost.Default,NotificationType.Default))))
								{
									VLC.Send("add "+SettingLocal.FilePathForLogo+Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.WifiHost.Default,NotificationType.Default));
								}
								VLC.Send("goto 1");
								Thread.Sleep(100);
								Display.Display_OFF = false;
								Display.BlinkOn();
								Task.Run(() =>
								{
									MainClass.ClearRAM_MEMORY(2000);
								});
								break;
							//SOFT_RESET
							case 4013:
								// The activation flag is cleared and saved before rebootCTL, so
								// the stored state already says not activated when the reboot is
								// requested.
								FlagLoading = false;
								FlagActivationCRM = false;
								SetActivationCRM();
								rebootCTL();
								break;
							case 4005:
								// Loading notice: FlagLoading becomes true and a wait clip is
								// chosen by the first ';' field. Numbers outside 0–3 play nothing,
								// but FlagLoading still stays true.
								FlagLoading = true;
								// i starts at 0, so a missing or non-numeric value leaves 0 and
								// the default wait clip plays. For example, "2;x" parses 2 and
								// plays the update clip, while "abc" plays the default one.
								int[] i = new int[1];
								try
								{
									Value = CRMMessage.value.Split(';').ToArray();
									i[0] = Convert.ToInt32(Value[0]);
								}
								catch
								{ }
								switch (i[0])
								{
									//load
									case 0:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Wait.Default,NotificationType.Wait));
										break;
									//loadActivation
									case 1:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Wait.Activation,NotificationType.Wait));
										break;
									//loadUpdate
									case 2:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Wait.Update,NotificationType.Wait));
										break;
									//loadVideoConvert
									case 3:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Wait.VideoConvert,NotificationType.Wait));
										break;
									default:
										break;
								}
								break;
							case 4055:
								// Success notice chosen by the first field, 0 to 6. A parse
								// failure leaves OKStatus[0] at 0, and any other number takes the
								// default branch, so both end on Success.Default. For example, "4"
								// plays the SetCRM clip.
								FlagLoading = false;
								int[] OKStatus = new int[1];
								try
								{
									Value = CRMMessage.value.Split(';').ToArray();
									OKStatus[0] = Convert.ToInt32(Value[0]);
								}
								catch
								{ }
								switch (OKStatus[0])
								{
									//okUpdatePlayerSettings
									case 0:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.Default,NotificationType.Success));
										break;
									//okActivation
									case 1:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.Activation,NotificationType.Success));
										break;
									//okUpdateApplication
									case 2:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.UpdateApp,NotificationType.Success));
										break;
									//okSyncNetworkSettings
									case 3:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.SyncNetworkSettings,NotificationType.Success));
										break;
									//okSetSCREEN_CRM
									case 4:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.SetCRM,NotificationType.Success));
										break;
									//okSetSCREEN_PLAYER
									case 5:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.SetPlayer,NotificationType.Success));
										break;
									//okSetSpeed
									case 6:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.SetSpeed,NotificationType.Success));
										break;
									default:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.Default,NotificationType.Success));
										break;
								}
								break;
							//CMD_WIFI_HOST
							case CODE_CRM.WIFI_HOST:
								// The Wi-Fi host playlist is built by WifiHostSetPlaylist after
								// loading is marked finished.
								FlagLoading = false;
								WifiHostSetPlaylist();
								break;
							//CMD_WIFI_LOGO
							case 4053:
								// Unlike the neighbouring cases, 4053 leaves FlagLoading
								// unchanged.
								LogoSetPlaylist();
								break;
							//device FORCE FPGA UPDATE AFTER REBOOT
							case 4015:
								// The auto-update flag is set and saved before the reboot. The
								// logo sector is then shown for one second before rebootCTL is
								// called.
								SettingLocal.FlagAutoUpdateFPGA = true;
								SaveFlagAutoUpdateFPGA();
								Display.SetSector(Display.SectorLogo);
								Thread.Sleep(1000);
								rebootCTL();
								break;
							//playlist
							case 4008:
								// The playlist request is only recorded, as FlagCRM_SET_Playlist,
								// and only when Mode is 0 and diagnostics are off. In any other
								// state the message has no effect.
								if((Mode == 0)&&(RS232.FlagDiagnostic == false))
								{
									FlagCRM_SET_Playlist = true;
								}
								break;
							//on
							case 4009:
								Display.СircleOn();
								break;
							//screenOn
							case 4010:
								// Screen on and screen off change the display only when the player
								// is not stopped and Mode is not 1. The console line is printed in
								// every case.
								if ((FlagPlayerStop == false)&&(Mode != 1))
								{
									Display.Display_OFF = false;
									Display.Display_ON = true;
									Display.BlinkOn();
								}
								Console.WriteLine("CRM SCREEN_ON");
								break;
							//screenOff
							case 4011:
								if ((FlagPlayerStop == false)&&(Mode != 1))
								{
									Display.Display_ON = false;
									Display.Display_OFF = true;
									Display.BlinkOff();
								}
								Console.WriteLine("CRM SCREEN_OFF");
								break;
							//updateSettings
							case 4012:
								// Update settings: Fsync runs first. Outside Mode 4 only the FPGA
								// auto-update flag is set and saved. In Mode 4 the result of
								// СheckUpdateFPGA (0 to 3) sets Mode, ModeRegistration and the
								// codes queued in MessageCRM and MessageErr.
								Fsync();
								if (Mode == 4)
								{
									int UpdateFPGAflag = СheckUpdateFPGA();
									switch (UpdateFPGAflag)
									{
										// Result 0 moves to Mode 5 and queues codes 3003 and 1006
										// in both lists. The same codes go to MessageCRM and
										// MessageErr.
										case 0:
											Mode = 5;
											ModeRegistration = 2;
											MessageCRM.Add(3003);
											MessageCRM.Add(1006);
											MessageErr.Add(3003);
											MessageErr.Add(1006);
											break;
										// Result 1 restores the mode stored in
										// SettingLocal.ModeFile and re-initialises the display
										// with its current R, G and B. A failed init queues 3005.
										// A successful one runs the registration script and sets
										// ModeRegistration to 3.
										case 1:
											Mode = SettingLocal.ModeFile;
											MessageCRM.Add(1006);
											if(Display.DisplayInit(Display.R,Display.G,Display.B) == false)
											{
												ModeRegistration = 2;
												MessageCRM.Add(3005);
												MessageErr.Add(3005);
											}
											else
											{
												BIN_BASH("/usr/share/welneren/core/set-registration.sh");
												ModeRegistration = 3;
												Console.WriteLine("ModeRegistration = Finish");
											}
											break;
										// Results 2 and 3 both queue 3004 with ModeRegistration 2.
										// Result 2 keeps Mode 4, while result 3 returns to
										// ModeFile.
										case 2:
											Mode = 4;
											ModeRegistration = 2;
											MessageCRM.Add(3004);
											MessageErr.Add(3004);
											break; 
										case 3:
											Mode = SettingLocal.ModeFile;
											ModeRegistration = 2;
											MessageCRM.Add(3004);
											MessageErr.Add(3004);
											break;
										default:
											break;
									}
									// After any result the device reboots when it is activated. If
									// it is not activated, it keeps running in the mode just set.
									if(FlagActivationCRM)
									{
										rebootCTL();
									}
								}
								else
								{
									SettingLocal.FlagAutoUpdateFPGA = true;
									SaveFlagAutoUpdateFPGA();
								}
								break;
							case 4014:
								DeviceReboot();
								break;
							// читать DNA
							case CODE_CRM.HARDWARE_CONFFIG:
								// The hardware identifier read from the display is encrypted with
								// Crypto.Encrypt before being sent back under the same code.
								string DNA_CMD = Display.ReadDNA();
								DNA_CMD = Crypto.Encrypt(DNA_CMD,"DNA_ENCRYPTION_KEY_PLACEHOLDER");
								SendCRM_ErrorWarning("cmd",CODE_CRM.HARDWARE_CONFFIG,"HARDWARE_CONFFIG",DNA_CMD);
								break;
							//set StartTime
							case 4018:
								try
								{
									// The value must parse as a double. On a parse failure neither
									// SetStartTime nor CheckTimeLicence runs, and only the error
									// line is logged.
									LicTime.SetStartTime(Convert.ToDouble(CRMMessage.value));
									Console.WriteLine("Set StartTime OK");
									CheckTimeLicence();
								}
								catch
								{
									Console.WriteLine("Error Set StartTime");
								}
								break;
							//set StopTime
							case 4017:
								try
								{
									// The start time is reset to the current UTC time as a Unix
									// timestamp before the received stop time is applied. The
									// licence window therefore runs from now to the given stop
									// time.
									LicTime.SetStartTime(ConvertToUnixTimestamp(DateTime.UtcNow));
									LicTime.SetStopTime(Convert.ToDouble(CRMMessage.value));
									Console.WriteLine("Set StopTime OK");
									CheckTimeLicence();
								}
								catch
								{
									Console.WriteLine("Error Set StopTime");
								}
								break;
							//GET SCREEN ANGLE
							case CODE_CRM.GET_SCREEN_ANGLE:
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_SCREEN_ANGLE,"GET_SCREEN_ANGLE",Display.Angle.ToString());
							break;
							//SET SCREEN ANGLE
							case CODE_CRM.SET_SCREEN_ANGLE:
								try
								{
									// Value is "offset;target". The offset is relative: with Angle
									// 90 and value "-30", a standalone device rotates to 60. On a
									// wall, the raw offset is sent instead, with the first three
									// characters of the target name removed. The target defaults
									// to the broadcast name.
									Value = CRMMessage.value.Split(';').ToArray();
									int SetAngle = 0;
									SetAngle = Display.Angle+Convert.ToInt32(Value[0]);
									string NameCMD232 = RS232.DeviceName_Broadcast;
									if (Value.Length>1)
									{
										NameCMD232 = Value[1];
									}
									if(FlagWall)
									{
										Task.Run(() =>
										{
											RS232Port.PI_Set_Diff_AngleF(NameCMD232.Substring(3),Convert.ToInt32(Value[0]));
										});
									}
									else
									{
										Display.Rotation(SetAngle);
									}
									// OK is sent as soon as the rotation or the wall task has been
									// started. The reply does not wait for the background task to
									// finish.
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_SCREEN_ANGLE,"SET_SCREEN_ANGLE","OK");
								}
								catch
								{
									Console.WriteLine("Error Set Angle = "+CRMMessage.value);
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_SCREEN_ANGLE,"SET_SCREEN_ANGLE","ERROR");
								}
							break;
							//SET DIAGNOSTIC SCREEN
							case CODE_CRM.TOOGLE_DIAGNOSTIC_SCREEN:
								// Value is "flag;name1;name2…". The split runs before the try, so
								// an exception from it reaches the per-line catch and gets no
								// reply.
								Value = CRMMessage.value.Split(';').ToArray();
								NameCmd = new string[1];
								NameCmd[0] = RS232.DeviceName_Broadcast;
								try
								{
									
									// Fields after the flag become the target names, so "1;A;B"
									// targets A and B. With only the flag, the list holds just the
									// broadcast name.
									if (Value.Length>1)
									{
										NameCmd = new string[Value.Length-1];
										for (int k = 0; k<Value.Length-1; k++)
										{
											NameCmd[k] = Value[k+1];
										}
									}
									// A flag of 1 turns diagnostics on; any other number turns
									// them off. A standalone device sets RS232.FlagDiagnostic and
									// swaps its own playlist, while a wall forwards the switch to
									// the named devices.
									if(Convert.ToInt32(Value[0]) == 1)
									{
										if(FlagWall == false)
										{
											RS232.FlagDiagnostic = true;
											DiagnosticSetPlaylist();
										}
										else
										{
											Task.Run(() =>
											{
												RS232Port.PI_Diagnostic_On(NameCmd);
											});
										}
									}
									else
									{
										if(FlagWall == false)
										{
											RS232.FlagDiagnostic = false;
											SetModePlaylist();
										}
										else
										{
											Task.Run(() =>
											{
												RS232Port.PI_Diagnostic_Off(NameCmd);
											});
										}
									}
									SendCRM_ErrorWarning("cmd",CODE_CRM.TOOGLE_DIAGNOSTIC_SCREEN,"TOOGLE_DIAGNOSTIC_SCREEN","OK");
								}
								catch
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.TOOGLE_DIAGNOSTIC_SCREEN,"TOOGLE_DIAGNOSTIC_SCREEN","ERROR");
								}
							break;
							//SET MODE Player and CRM
							case CODE_CRM.SET_MODE:
								try
								{
									// Convert.ToByte rejects non-numeric values and values outside
									// 0–255. Both cases get the ERROR reply without calling
									// SetMode.
									SetMode(Convert.ToByte(CRMMessage.value));
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_MODE,"SET_MODE","OK");
								}
								catch
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_MODE,"SET_MODE","ERROR");
								}
							break;
							//set StopTimeSync
							case 4024:
								try
								{
									// The sync and demo end times follow the same pattern as the
									// start time: parse a double, store it, then re-run
									// CheckTimeLicence. Any failure only logs.
									LicTime.SetStopTimeSync(Convert.ToDouble(CRMMessage.value));
									Console.WriteLine("Set StopTimeSync OK");
									CheckTimeLicence();
								}
								catch
								{
									Console.WriteLine("Error Set StopTimeSync");
								}
							break;
							//set StopTimeDemo
							case 4027:
							try
							{
								LicTime.SetDemoTimeSync(Convert.ToDouble(CRMMessage.value));
								Console.WriteLine("Set StopTimeDemo OK");
								CheckTimeLicence();
							}
							catch
							{
								Console.WriteLine("Error Set StopTimeDemo");
							}
							break;
							//set ClientID
							case 4028:
							try
							{
								// The client ID is written to settings only when it differs from
								// the stored one, so repeating the same ID does not rewrite the
								// setting.
								if(CRMMessage.value != SettingLocal.ClientID)
								{
									SettingLocal.ClientID = CRMMessage.value;
									SettingLocal.SaveSettingLocal("ClientID",SettingLocal.ClientID);
									Console.WriteLine("Set Client ID OK");
								}
							}
							catch
							{
								Console.WriteLine("Error Set Client ID");
							}
							break;
							//SET COLOR R G B
							case CODE_CRM.SET_COLOR:
								try
								{
									// Value is "R;G;B;names…", and each channel must fit in a
									// byte. For example, "300;0;0" throws, and the catch replies
									// ERROR.
									string[] ColorS = CRMMessage.value.Split(';').ToArray();
									byte R = Convert.ToByte(ColorS[0]);
									byte G = Convert.ToByte(ColorS[1]);
									byte B = Convert.ToByte(ColorS[2]);
									// A colour change resets the stored brightness to -1 and saves
									// it before the display is re-initialised. For example, stored
									// 255/255/255 and value "200;255;255" trigger the reset. If
									// the colour is the same, the display is left untouched.
									if ((SettingLocal.R != R)||(SettingLocal.G != G)||(SettingLocal.B != B))
									{
										if (SettingLocal.Brightness != -1)
										{
											SettingLocal.Brightness = -1;
											SettingLocal.SaveSettingLocal("Brightness",Convert.ToString(SettingLocal.Brightness));
											
										}
										Display.InitBrightnessDisplay(R,G,B);
										Console.WriteLine("Set Color OK");
									}
									// On a wall, the colour is forwarded even when the local
									// values are unchanged. Names come from the fourth field
									// onward, and "1;2;3;" yields one empty name, which falls back
									// to broadcast.
									if(FlagWall)
									{
										Value = ColorS;
										NameCmd = new string[1];
										NameCmd[0] = RS232.DeviceName_Broadcast;
										if (Value.Length>3)
										{
											NameCmd = new string[Value.Length-3];
											for (int k = 0; k<Value.Length-3; k++)
											{
												NameCmd[k] = Value[k+3];
											}
										}
										if(NameCmd[0] == "")
										{
											NameCmd[0] = RS232.DeviceName_Broadcast;
										}
										Task.Run(() =>
										{
											RS232Port.PI_SetBrightness(NameCmd,R,G,B);
										});
									}
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_COLOR,"SET_COLOR","OK");
								}
								catch
								{
										Console.WriteLine("Error Set Color");
										SendCRM_ErrorWarning("cmd",CODE_CRM.SET_COLOR,"SET_COLOR","ERROR");
								}
							break;
							//GET COLOR R G B
							case CODE_CRM.GET_COLOR:
								try
								{
										// The brightness is read back from the display first, so
										// the "R;G;B" reply reflects the hardware rather than
										// stored settings.
										Display.ReadBrightnessDisplay();
										SendCRM_ErrorWarning("cmd",CODE_CRM.GET_COLOR,"GET_COLOR",Display.R+";"+Display.G+";"+Display.B);
								}
								catch
								{
										Console.WriteLine("Error GET_COLOR Color");
										SendCRM_ErrorWarning("cmd",CODE_CRM.GET_COLOR,"GET_COLOR","ERROR");
								}
							break;
							//GET MODE
							case CODE_CRM.GET_MODE:
								// The reply combines the running mode and the wall flag, for
								// example "3;False".
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_MODE,"GET_MODE",Mode.ToString()+";"+FlagWall.ToString());
							break;
							//GET OPERATION MODE
							case CODE_CRM.GET_OPERATION_MODE:
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_OPERATION_MODE,"GET_OPERATION_MODE",SettingLocal.ModeFile.ToString());
							break;
							//SET OPERATION MODE
							case CODE_CRM.SET_OPERATION_MODE:
							try
							{
							// Only operation modes 0 and 1 are accepted. The value is saved under
							// "Mode" and OK is sent before the mode is applied.
							byte ModeSet = Convert.ToByte(CRMMessage.value);
								if ((ModeSet == 0)||(ModeSet == 1))
								{
									SettingLocal.SaveSettingLocal("Mode",ModeSet.ToString());
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_OPERATION_MODE,"SET_OPERATION_MODE","OK");
									// Outside Mode 3 the new mode takes effect at once through
									// SetMode, with FlagSetModeSuccess set beforehand. In Mode 3
									// the running mode is kept, and only a two-second success clip
									// matching the chosen mode plays on a background task.
									if(Mode != 3)
									{
										FlagSetModeSuccess = true;
										SetMode(ModeSet);
									}
									else
									{
										switch (ModeSet)
										{
										//okSetSCREEN_CRM
										case 0:
											Task.Run(() =>
											{
												PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.SetCRM,NotificationType.Success),2000);
											});
											break;
										//okSetSCREEN_PLAYER
										case 1:
											Task.Run(() =>
											{
												PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.SetPlayer,NotificationType.Success),2000);
											});
											break;
										default:
											Task.Run(() =>
											{
												PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.Default,NotificationType.Success),2000);
											});
											break;
										}
									}
									if(FlagWall)
									{
										// The wall copy of the mode always goes to the broadcast
										// name, never to individual devices.
										string[] DeviceNameWall = new string[1];
										DeviceNameWall[0] = RS232.DeviceName_Broadcast;
										Task.Run(() =>
										{
											RS232Port.PI_Set_MODE(DeviceNameWall,ModeSet);
										});
									}
								}
								else
								{
									// A numeric value other than 0 or 1 gets ERROR plus a short
									// error clip. A non-numeric value reaches the outer catch and
									// gets only the ERROR reply.
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_OPERATION_MODE,"SET_OPERATION_MODE","ERROR");
									Task.Run(() =>
									{
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Error.Default,NotificationType.Error),100);
									});
								}
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.SET_OPERATION_MODE,"SET_OPERATION_MODE","ERROR");
							}
							break;
							//GET PLAYLIST
							case CODE_CRM.GET_PLAYLIST:
								// When FlagMedia is 0, the current title is queried from VLC: two
								// "key" sends, then two "get_title" requests 10 ms apart, keeping
								// only the trimmed second answer. Otherwise the stored ActivMedia
								// is reported.
								if (PlayList.FlagMedia == 0)
								{
									VLC.Send("key");
									VLC.Send("key");
									PlayList.ActivMedia = VLC.Send_Recive("get_title");
									Thread.Sleep(10);
									PlayList.ActivMedia = VLC.Send_Recive("get_title");
									PlayList.ActivMedia = PlayList.ActivMedia.Trim();
								}
								// Reply format is "PlaylistName;ActivMedia;FlagMedia".
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_PLAYLIST,"GET_PLAYLIST",SettingLocal.PlaylistName+";"+PlayList.ActivMedia+";"+PlayList.FlagMedia);
							break;
							//GET_ANALITICS
							case CODE_CRM.GET_ANALITICS:
								try
								{
									// Analytics are only reported while FlagGlobalSync is set. The
									// reply is playlist name, media name, FlagMedia, position and
									// start date as a Unix timestamp, all joined with ';'.
									if(FlagGlobalSync)
									{
										SendCRM_ErrorWarning("cmd", CODE_CRM.GET_ANALITICS, "GET_ANALITICS", SettingLocal.PlaylistName+";"+Analitic_Media.MediaName+";"+PlayList.FlagMedia+";"+Analitic_Media.position+";"+ConvertToUnixTimestamp(Analitic_Media.StartDate));
									}
									else
									{
										SendCRM_ErrorWarning("cmd", CODE_CRM.GET_ANALITICS, "GET_ANALITICS", "ERROR");
									}
								}
								catch
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_ANALITICS,"GET_ANALITICS","ERROR");
								}
							break;
							//GET ACTIVACTION
							case 4032:
								// The activation flag is sent as "True" or "False".
								SendCRM_ErrorWarning("cmd",4032,"GET_ACTIVATION",FlagActivationCRM.ToString());
							break;
							//GET TEMP
							case CODE_CRM.GET_TEMP:
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_TEMP,"GET_TEMP",Temperature.ToString());
							break;
							//GET ENGINE SPEED
							case CODE_CRM.GET_ENGINE_SPEED:
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_ENGINE_SPEED,"GET_ENGINE_SPEED",Display.rpmI2C.ToString());
							break;
							//GET LICENCE_TIME
							case 4035:
								// The three licence end times are sent as their stored numbers,
								// each under its own code and label.
								SendCRM_ErrorWarning("cmd",4035,"GET_LICENCE_TIME_END",LicTime.StopTime.ToString());
							break;
							//GET LICENCE_TIME_SYNC
							case 4036:
								SendCRM_ErrorWarning("cmd",4036,"GET_LICENCE_SYNC_END",LicTime.StopTimeSync.ToString());
							break;
							//GET LICENCE_TIME_DEMO
							case 4037:
								SendCRM_ErrorWarning("cmd",4037,"GET_LICENCE_DEMO_END",LicTime.StopTimeDemo.ToString());
							break;
							//ERROR LOAD
							case 4038:
								FlagLoading = false;
								// Load error: loading is cleared and an error clip is chosen by
								// the first field, 0 to 5. A parse failure leaves 0, and unknown
								// numbers take the default branch, so both play Error.Default.
								int[] ErrorValue = new int[1];
								try
								{
									Value = CRMMessage.value.Split(';').ToArray();
									ErrorValue[0] = Convert.ToInt32(Value[0]);
								}
								catch
								{ }
								switch (ErrorValue[0])
								{
									//error
									case 0:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Error.Default,NotificationType.Error));
										break;
									//errorUpdateSD
									case 1:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Error.UpdateSD,NotificationType.Error));
										break;
									//errorFreeMemory
									case 2:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Error.Memory,NotificationType.Error));
										break;
									//errorUpdateApplication
									case 3:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Error.UpdateApp,NotificationType.Error));
										break;
									//errorActivation
									case 4:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Error.Activation,NotificationType.Error));
										break;
									//errorActivationLimit
									case 5:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Error.ActivationLimit,NotificationType.Error));
										break;
									default:
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Error.Default,NotificationType.Error));
										break;
								}
							break;
							//GET_MEDIA_INFO
							case CODE_CRM.GET_MEDIA_INFO:
								try
								{
									// The reply lists player media files first, then CRM media
									// files. The array is sized for both folders, so uris_i runs
									// across them without overflow.
									string[] uris = Directory.GetFiles(Socket.FilePathForMedia);
									string[] urisCRM = Directory.GetFiles(SettingLocal.FilePathForMediaCRM);
									string[] urisFile = new string[uris.Length+urisCRM.Length];
									int uris_i = 0;
									sqLite.Table1 TableMedia;
									foreach (string filesPath in uris)
									{
										urisFile[uris_i] = Path.GetFileName(filesPath);
										TableMedia = PlayList.SearchInBaseFast(SettingLocal.FilePathForMedia,urisFile[uris_i],TypeMedia.Player);
										// Each entry becomes "name;duration;size;HASH;sign;codec"
										// with the hash upper-cased. Entries are later joined with
										// '\n' into one reply.
										urisFile[uris_i] = urisFile[uris_i]+";"+TableMedia.duaration+";"+TableMedia.size+";"+TableMedia.hash.ToUpper()+";"+TableMedia.sign+";"+TableMedia.codec;
										uris_i = uris_i+1;
									}
									foreach (string filesPath in urisCRM)
									{
										// CRM files are reported with the Setting.mediaCRM prefix
										// and looked up as TypeMedia.CRM. The lookup base is still
										// FilePathForMedia. Any exception here only logs, and no
										// reply is sent.
										urisFile[uris_i] = Setting.mediaCRM+Path.GetFileName(filesPath);
										TableMedia = PlayList.SearchInBaseFast(SettingLocal.FilePathForMedia,urisFile[uris_i],TypeMedia.CRM);
										urisFile[uris_i] = urisFile[uris_i]+";"+TableMedia.duaration+";"+TableMedia.size+";"+TableMedia.hash.ToUpper()+";"+TableMedia.sign+";"+TableMedia.codec;
										uris_i = uris_i+1;
									}
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_MEDIA_INFO,"GET_MEDIA_INFO",string.Join("\n",urisFile));
								}	
								catch
								{
									Console.WriteLine("Error read MEDIA_INFO");
								}
							break;
							//CMD_PLAY_MEDIA
							case CODE_CRM.PLAY_MEDIA:
								// Value is "file;time". The command runs only on an activated
								// device outside Mode 7; otherwise the reply is ERROR.
								if((FlagActivationCRM)&&(Mode != 7))
								{
									string[] VlCCMD;
									string VlCLoad = CRMMessage.value.ToString();
									NameCmd = new string[1];
									NameCmd[0] = RS232.DeviceName_Broadcast;
									try
									{
										VlCCMD = VlCLoad.Split(';').ToArray();
										// Names that resolve outside the media folder are
										// rejected, for example "../other/x.mp4". This break
										// leaves the switch straight after the ERROR reply.
										if (!IsPathInFolder(SettingLocal.FilePathForMedia,VlCCMD[0]))
										{
											SendCRM_ErrorWarning("cmd",CODE_CRM.PLAY_MEDIA,"PLAY_MEDIA","ERROR");
											break;
										}
										int TimeForSync = 0;
										Flag_Repeat_Play_Media = false;
										try
										{
											// A missing or non-numeric time field becomes 0.
											TimeForSync =  Convert.ToInt32(VlCCMD[1]);
										}
										catch
										{
											TimeForSync = 0;
										}
										if (FlagWall)
										{
											// While the RS232 bus is busy, the reply is BUSY under
											// code 4040 with the file name, and return ends the
											// whole method, so later lines of the message are
											// dropped.
											if(!RS232.FlagBuzy485CMD)
											{
												Task.Run(() =>
												{
													RS232Port.PI_Send_Player_CMD(NameCmd,2102,"addMedia "+VlCCMD[0],TimeForSync);
												});
											}
											else
											{
												SendCRM_ErrorWarning("cmd",4040,VlCCMD[0],"BUSY");
												return;
											}
										}
										else
										{
											CMD_SYNC.code = 2102;
											CMD_SYNC.data = "addMedia "+VlCCMD[0];
											CMD_SYNC.Time = Convert.ToInt64(TimeForSync);
										}
										SendCRM_ErrorWarning("cmd",CODE_CRM.PLAY_MEDIA,"PLAY_MEDIA","OK");
									}
									catch
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.PLAY_MEDIA,"PLAY_MEDIA","ERROR");
									}
								}
								else
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.PLAY_MEDIA,"PLAY_MEDIA","ERROR");
								}
							break;
							//SEND PLAYER
							case 4040:
								// Value is "command;time;names…". Memory cleanup is started before
								// any checks.
								Task.Run(() =>
								{
									MainClass.ClearRAM_MEMORY(2000);
								});
								if((FlagActivationCRM)&&(Mode != 7))
								{
									string[] VlCCMD;
									string VlCLoad = CRMMessage.value.ToString();
									try
									{
										VlCCMD = VlCLoad.Split(';').ToArray();
										string[] CMD_Media = VlCCMD[0].Split(' ');
										if ((CMD_Media[0] == "addMedia")&&(VlCCMD[0].Length > CMD_Media[0].Length)&&!IsPathInFolder(SettingLocal.FilePathForMedia,VlCCMD[0].Substring(CMD_Media[0].Length+1)))
										{
											SendCRM_ErrorWarning("cmd",4040,"addMedia","ERROR");
											return;
										}
										// On a wall, the time comes from the second field and the
										// target names from the third onward. An empty first name
										// falls back to broadcast.
										if (FlagWall)
										{
											int TimeForSync = 0;
											try
											{
												TimeForSync =  Convert.ToInt32(VlCCMD[1]);
											}
											catch
											{
												TimeForSync = 0;
											}
											Value = VlCCMD;
											NameCmd = new string[1];
											NameCmd[0] = RS232.DeviceName_Broadcast;
											if (Value.Length>2)
											{
												NameCmd = new string[Value.Length-2];
												for (int k = 0; k<Value.Length-2; k++)
												{
													NameCmd[k] = Value[k+2];
												}
											}
											if(NameCmd[0] == "")
											{
												NameCmd[0] = RS232.DeviceName_Broadcast;
											}
											// While the bus is free, CMD_SYNC is set to code 2102
											// with empty data before the command is handled.
											if(RS232.FlagBuzy485CMD == false)
											{
												CMD_SYNC.code = 2102;
												CMD_SYNC.data = "";
											}
											// The volume commands act on the local VLC and the
											// stored volume and are not forwarded over RS232.
											// Every other command word goes to the wall devices
											// unless the bus is busy, in which case BUSY is sent
											// and the method returns.
											string[] CMD_1 = VlCCMD[0].Split(' ').ToArray();
											switch (CMD_1[0])
											{
												case "volup":
													VLC.Send(VlCCMD[0]);
													try
													{
														// "volup n" raises the volume by n×13, capped at
														// maxVolume. For example, 100 with "volup 2" becomes
														// 126. "voldown" lowers it the same way, floored at
														// minVolume. The result is saved either way.
														SettingLocal.Volume = SettingLocal.Volume+Convert.ToInt32(CMD_1[1])*13;
														if (SettingLocal.Volume>SettingLocal.maxVolume)
														{
															SettingLocal.Volume = SettingLocal.maxVolume;
														}
														SettingLocal.SaveSettingLocal("Volume",SettingLocal.Volume.ToString());
													}
													catch
													{
														SendCRM_ErrorWarning("cmd",4040,"volup","ERROR");
													}
												break;
												case "voldown":
													VLC.Send(VlCCMD[0]);
													try
													{
														SettingLocal.Volume = SettingLocal.Volume-Convert.ToInt32(CMD_1[1])*13;
														if (SettingLocal.Volume<SettingLocal.minVolume)
														{
															SettingLocal.Volume = SettingLocal.minVolume;
														}
														SettingLocal.SaveSettingLocal("Volume",SettingLocal.Volume.ToString());
													}
													catch
													{
														SendCRM_ErrorWarning("cmd",4040,"voldown","ERROR");
													}
												break;
												case "volget":
													SendCRM_ErrorWarning("cmd",4040,"volget",SettingLocal.Volume.ToString());
												break;
												case "volume":
													VLC.Send(VlCCMD[0]);
													try
													{
														// "volume n" sets an absolute level clamped to
														// 0–300, so "volume 350" stores 300 and "volume -5"
														// stores 0.
														SettingLocal.Volume = Convert.ToInt32(CMD_1[1]);
														if (SettingLocal.Volume>300)
														{
															SettingLocal.Volume = 300;
														}
														if (SettingLocal.Volume<0)
														{
															SettingLocal.Volume = 0;
														}
														SettingLocal.SaveSettingLocal("Volume",SettingLocal.Volume.ToString());
													}
													catch
													{
														SendCRM_ErrorWarning("cmd",4040,"volume","ERROR");
													}
												break;
												default:
												
													if(RS232.FlagBuzy485CMD == false)
													{
														Task.Run(() =>
														{
															RS232Port.PI_Send_Player_CMD(NameCmd,2102,VlCCMD[0],TimeForSync);
														});
													}
													else
													{
														SendCRM_ErrorWarning("cmd",4040,VlCCMD[0],"BUSY");
														return;
													}
												break;
											}
											// These three words are excluded from the OK reply. On
											// a wall, "volget" has already answered with the
											// level, and "stats" and "get_time" get no reply in
											// this branch.
											if((CMD_1[0] != "volget")&&(CMD_1[0] != "stats")&&(CMD_1[0] != "get_time"))
											{
												SendCRM_ErrorWarning("cmd",4040,CMD_1[0],"OK");
											}
										}
										else
										{
											// Standalone: a non-empty time field stores the
											// command in CMD_SYNC for later. For example,
											// "pause;1200" gives code 2102, data "pause" and time
											// 1200. "pause;" reduces to one field with code 0 and
											// runs immediately below. "pause" with no ';' throws
											// on VlCCMD[1] and lands in the catch.
											if (VlCCMD[1] != "")
											{
												CMD_SYNC.code = 2102;
												CMD_SYNC.data = VlCCMD[0];
												CMD_SYNC.Time = Convert.ToInt64(VlCCMD[1]);
											}
											else
											{
												string tempCMD = VlCCMD[0];
												VlCCMD = new string[1];
												VlCCMD[0] = tempCMD;
												CMD_SYNC.code = 0; 
											}
										}
									}
									catch
									{
										// After any exception VlCCMD holds one empty command, so
										// the checks below still have an element 0 to read.
										VlCCMD = new string[1];
										VlCCMD[0] = "";
										Console.WriteLine("Catch send Player");
									}
									// Immediate execution needs a single remaining command,
									// CMD_SYNC.code equal to 0 and a standalone device. A non-zero
									// code left in CMD_SYNC also sends the command to the else
									// branch.
									if((VlCCMD.Length<=1)&&(CMD_SYNC.code == 0)&&(FlagWall == false))
									{
										VlCLoad = VlCCMD[0];
										VlCCMD = VlCLoad.Split(' ').ToArray();
										// The raw command text goes to VLC first. If VLC.Send
										// returns false, the reply is ERROR with the command word,
										// and none of the follow-up handling below runs.
										if (VLC.Send(VlCLoad))
										{
											switch (VlCCMD[0])
											{
												//addMedia
												case "addMedia":
													// The media path is FilePathForMedia plus the text
													// after "addMedia ". A missing file replies ERROR
													// and returns from the method.
													if (File.Exists(SettingLocal.FilePathForMedia+VlCLoad.Substring(VlCCMD[0].Length+1)))
													{
														PlayList.SetPlayMedia(SettingLocal.FilePathForMedia,VlCLoad.Substring(VlCCMD[0].Length+1));
													}
													else
													{
														SendCRM_ErrorWarning("cmd",4040,"addMedia","ERROR");
														return;
													}
												break;
												//pause
												case "pause":
													// FlagPause records a pause, so a later "play" sends
													// "pause" again to toggle VLC back before the
													// display blinks on.
													FlagPause = true;
												break;
												//play
												case "play":
													if (FlagPause)
													{
														VLC.Send("pause");
														FlagPause = false;
													}
													Display.BlinkOn();
												break;
												//stop
												case "stop":
													// "stop" resets ActivMedia to "0", which
													// GET_PLAYLIST then reports, and blinks the display
													// off.
													PlayList.ActivMedia = "0";
													Display.BlinkOff();
											break;
											//volget
											case "volget":
												SendCRM_ErrorWarning("cmd",4040,"volget",SettingLocal.Volume.ToString());
											break;
											//volume
											case "volume":
												try
												{
													SettingLocal.Volume = Convert.ToInt32(VlCCMD[1]);
													if (SettingLocal.Volume>300)
													{
														SettingLocal.Volume = 300;
													}
													if (SettingLocal.Volume<0)
													{
														SettingLocal.Volume = 0;
													}
													SettingLocal.SaveSettingLocal("Volume",SettingLocal.Volume.ToString());
												}
												catch
												{
													SendCRM_ErrorWarning("cmd",4040,"volume","ERROR");
												}
											break;
											//stats
											case "stats":
												// Two "key" sends precede two "stats" requests 100
												// ms apart. Only the second answer is sent back.
												VLC.Send("key");
												VLC.Send("key");
												string presentation = VLC.Send_Recive("stats");
												Thread.Sleep(100);
												presentation = VLC.Send_Recive("stats");
												SendCRM_ErrorWarning("cmd",4040,"stats",presentation);
											break;
											//get_time
											case "get_time":
												VLC.Send("key");
												VLC.Send("key");
												// Polls "get_time" up to 50 times, 100 ms apart
												// (about five seconds), and sends the first answer
												// that parses as an int. The counter increments in
												// the condition, so it reads 50 on the last failed
												// attempt, and that attempt sends ERROR.
												int getTimeAttempts = 0;
												while (getTimeAttempts++ < 50)
												{
													string presentation1 = VLC.Send_Recive("get_time");
													Thread.Sleep(100);
													try
													{
														int time = Convert.ToInt32(presentation1);
														SendCRM_ErrorWarning("cmd",4040,"get_time",time.ToString());
														break;
													}
													catch
													{
														if (getTimeAttempts >= 50)
														{
															SendCRM_ErrorWarning("cmd",4040,"get_time","ERROR");
														}
													}
												}
											break;
											}
											if((VlCCMD[0] != "volget")&&(VlCCMD[0] != "stats")&&(VlCCMD[0] != "get_time"))
											{
												SendCRM_ErrorWarning("cmd",4040,VlCCMD[0],"OK");
											}
										}
										else
										{
											SendCRM_ErrorWarning("cmd",4040,VlCCMD[0],"ERROR");
										}
									}
									else
									{
										// This branch is reached by deferred CMD_SYNC commands and
										// by wall commands. Only the standalone ones get the OK
										// reply here, because the wall path answered earlier.
										if((FlagWall == false)&&((VlCCMD[0] != "volget")&&(VlCCMD[0] != "stats")&&(VlCCMD[0] != "get_time")))
										{
											SendCRM_ErrorWarning("cmd",4040,VlCCMD[0],"OK");
										}
									}
								}
								else
								{
									// A device that is not activated, or is in Mode 7, gets one
									// ERROR reply labelled "mode".
									SendCRM_ErrorWarning("cmd",4040,"mode","ERROR");
								}
							break;
							//SET_PLAYLIST_APP
							case CODE_CRM.SET_PLAYLIST_APP:
								// Value is "playlist;time;start;names…". The command is refused
								// with BUSY while FlagSDCard is set, and with ERROR MODE when the
								// device is not activated or is in Mode 7.
								Task.Run(() =>
								{
									MainClass.ClearRAM_MEMORY(2000);
								});
								if (FlagSDCard == false)
								{
									if((FlagActivationCRM)&&(Mode != 7))
									{
										string StrLoad = CRMMessage.value.ToString();
										string[] StrCmd = CRMMessage.value.ToString().Split(';').ToArray();
										int countmediaplay = 1;
										try
										{
											// The start position is read only when more than three
											// fields exist. For example, "list.txt;0;3" keeps 1,
											// while "list.txt;0;3;A" uses 3.
											if (StrCmd.Length>3)
											{
												countmediaplay =  Convert.ToInt32(StrCmd[2]);
											}
										}
										catch
										{
											countmediaplay = 1;
										}
										// On a wall, the playlist name goes out with code 2014
										// addressed as "0" and becomes the saved PlaylistName. A
										// busy bus replies BUSY and returns from the method.
										if (FlagWall)
										{
											Value = StrCmd;
											NameCmd = new string[1];
											NameCmd[0] = RS232.DeviceName_Broadcast;
											if (Value.Length>3)
											{
												NameCmd = new string[Value.Length-3];
												for (int k = 0; k<Value.Length-3; k++)
												{
													NameCmd[k] = Value[k+3];
												}
											}
											if(NameCmd[0] == "")
											{
												NameCmd[0] = RS232.DeviceName_Broadcast;
											}
											int TimeForSync = 0;
											try
											{
												TimeForSync =  Convert.ToInt32(StrCmd[1]);
											}
											catch
											{
												TimeForSync = 0;
											}
											if(RS232.FlagBuzy485CMD == false)
											{
												CMD_SYNC.code = 2014;
												CMD_SYNC.data = "";
												Task.Run(() =>
												{
													RS232Port.PI_Send_Player_CMD("0",2014,StrCmd[0],TimeForSync);
												});
												SettingLocal.PlaylistName = StrCmd[0];
												SettingLocal.SaveSettingLocal("PlaylistName",StrCmd[0]);
											}
											else
											{
												SendCRM_ErrorWarning("cmd",CODE_CRM.SET_PLAYLIST_APP,"SET_PLAYLIST_APP","BUSY");
												return;
											}
										}
										else
										{
											// Standalone with a time field: a non-empty time
											// defers the playlist through CMD_SYNC code 2014. An
											// empty time cuts StrCmd to one element so the
											// immediate path below runs. A parse failure sets code
											// 0 but keeps both fields, so nothing starts.
											if(StrCmd.Length>1)
											{
												StrLoad = StrCmd[0];
												try
												{
													if (StrCmd[1] != "")
													{
														CMD_SYNC.code = 2014;
														CMD_SYNC.data = StrCmd[0];
														CMD_SYNC.Time = Convert.ToInt64(StrCmd[1]);

													}
													else
													{
														string tempCMD = StrCmd[0];
														StrCmd = new string[1];
														StrCmd[0] = tempCMD;
														CMD_SYNC.code = 0; 
													}
												}
												catch
												{
													CMD_SYNC.code = 0;
												}
												SettingLocal.PlaylistName = StrCmd[0];
												SettingLocal.SaveSettingLocal("PlaylistName",StrCmd[0]);
											}
										}
										// The playlist is loaded immediately only when a single
										// field remains on a standalone device. A bare "list.txt"
										// also takes this path, with StrLoad being the whole
										// value.
										if ((StrCmd.Length == 1)&&(FlagWall == false))
										{
											if(PlayList.SetPlayList(StrLoad,SettingLocal.FilePathForPlaylist,SettingLocal.FilePathForMedia,VLC,true))
											{
												// CountMediaPlay is the start position minus one. If
												// that gives 0, the playlist length is used instead:
												// start 1 with five entries gives 5, while start 3
												// gives 2. VLC then jumps to the start position.
												CountMediaPlay = countmediaplay-1;
												if ((CountMediaPlay == 0)&&(PlayList.ListForPlay != null))
												{
													CountMediaPlay = PlayList.ListForPlay.Length;
												}
												VLC.Send("goto "+countmediaplay);
												SettingLocal.PlaylistName = StrLoad;
												Thread.Sleep(500);
												Display.Display_OFF = false;
												Display.BlinkOn();
												Task.Run(() =>
												{
													MainClass.ClearRAM_MEMORY(2000);
												});
											}
											else
											{
												// If the playlist fails to load, the Wi-Fi host
												// notice plays when that mode is active, otherwise
												// the logo. OK is still sent afterwards.
												if(Display.WIFI_HOST())
												{
													PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.WifiHost.Default,NotificationType.Default));
												}
												else
												{
													PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Logo.Default,NotificationType.Default));
												}
											}
										}
										SendCRM_ErrorWarning("cmd",CODE_CRM.SET_PLAYLIST_APP,"SET_PLAYLIST_APP","OK");
									}
									else
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.SET_PLAYLIST_APP,"SET_PLAYLIST_APP","ERROR MODE");
									}
								}
								else
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_PLAYLIST_APP,"SET_PLAYLIST_APP","BUSY");
								}
							break;
							//TURN_DEVICE_ON
							case CODE_CRM.TURN_DEVICE_ON:
								// Wall only: every ';' field becomes a target name, with no
								// broadcast fallback, so "A;B" powers on A and B. A standalone
								// device replies ERROR MODE.
								if (FlagWall)
								{
									Value = CRMMessage.value.Split(';').ToArray();
									NameCmd = new string[1];
									NameCmd[0] = RS232.DeviceName_Broadcast;
									try
									{
										NameCmd = new string[Value.Length];
										for (int k = 0; k<Value.Length; k++)
										{
											NameCmd[k] = Value[k];
										}
										Task.Run(() =>
										{
											RS232Port.PI_Power_On(NameCmd);
										});
										Console.WriteLine("CRM 485 PI_Power_On");
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_DEVICE_ON,"TURN_DEVICE_ON","OK");
									}
									catch
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_DEVICE_ON,"TURN_DEVICE_ON","ERROR");
										Console.WriteLine(" 485 ERROR");
									}
								}
								else
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_DEVICE_ON,"TURN_DEVICE_ON","ERROR MODE");
									Console.WriteLine(" 485 ERROR MODE");
								}
							break;
							//TURN_DEVICE_OFF
							case CODE_CRM.TURN_DEVICE_OFF:
								// Power off follows the same rules as power on: wall only, and
								// every field is a device name.
								if (FlagWall)
								{
									Value = CRMMessage.value.Split(';').ToArray();
									NameCmd = new string[1];
									NameCmd[0] = RS232.DeviceName_Broadcast;
									try
									{
										NameCmd = new string[Value.Length];
										for (int k = 0; k<Value.Length; k++)
										{
											NameCmd[k] = Value[k];
										}
										Task.Run(() =>
										{
											RS232Port.PI_Power_Off(NameCmd);
										});
										Console.WriteLine("CRM 485 PI_Power_Off");
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_DEVICE_OFF,"TURN_DEVICE_OFF","OK");
									}
									catch
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_DEVICE_OFF,"TURN_DEVICE_OFF","ERROR");
										Console.WriteLine(" 485 TURN_DEVICE_OFF ERROR");
									}
								}
								else
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_DEVICE_OFF,"TURN_DEVICE_OFF","ERROR MODE");
									Console.WriteLine(" 485 TURN_DEVICE_OFF ERROR MODE");
								}
							break;
							//TURN_ENGINE_ON
							case CODE_CRM.TURN_ENGINE_ON:
								// On a wall, the motor command goes to the named devices. On a
								// standalone device, Eragon_Motor_On runs on a task whose bool
								// result is not awaited, so OK only means the task was started.
								if (FlagWall)
								{
									try
									{
										Value = CRMMessage.value.Split(';').ToArray();
										NameCmd = new string[1];
										NameCmd[0] = RS232.DeviceName_Broadcast;
										NameCmd = new string[Value.Length];
										for (int k = 0; k<Value.Length; k++)
										{
											NameCmd[k] = Value[k];
										}
										Task.Run(() =>
										{
											RS232Port.PI_Motor_On(NameCmd);
										});
										Console.WriteLine("CRM 485 PI_Motor_On");
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_ENGINE_ON,"TURN_ENGINE_ON","OK");
									}	
									catch
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_ENGINE_ON,"TURN_ENGINE_ON","ERROR");
										Console.WriteLine(" 485 ERROR");
									}
								}
								else
								{
									try
									{
										Task.Run<bool>(() =>
										{
											return RS232Port.Eragon_Motor_On();
										});
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_ENGINE_ON,"TURN_ENGINE_ON","OK");
									}
									catch
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_ENGINE_ON,"TURN_ENGINE_ON","ERROR");
										Console.WriteLine(" 485 ERROR");
									}
								}
							break;
							//TURN_ENGINE_OFF
							case CODE_CRM.TURN_ENGINE_OFF:
								// Motor off mirrors motor on: named wall devices, or an unawaited
								// Eragon_Motor_Off task on a standalone device.
								if (FlagWall)
								{
									Value = CRMMessage.value.Split(';').ToArray();
									NameCmd = new string[1];
									NameCmd[0] = RS232.DeviceName_Broadcast;
									try
									{
										NameCmd = new string[Value.Length];
										for (int k = 0; k<Value.Length; k++)
										{
											NameCmd[k] = Value[k];
										}
										Task.Run(() =>
										{
											RS232Port.PI_Motor_Off(NameCmd);
										});
										Console.WriteLine("CRM 485 PI_Motor_Off");
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_ENGINE_OFF,"TURN_ENGINE_OFF","OK");
									}	
									catch
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_ENGINE_OFF,"TURN_ENGINE_OFF","ERROR");
										Console.WriteLine(" 485 ERROR");
									}
								}
								else
								{
									try
									{
										Task.Run<bool>(() =>
										{
											return RS232Port.Eragon_Motor_Off();
										});
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_ENGINE_OFF,"TURN_ENGINE_OFF","OK");
									}
									catch
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.TURN_ENGINE_OFF,"TURN_ENGINE_OFF","ERROR");
										Console.WriteLine(" 485 ERROR");
									}
								}
							break;
							//SET_WALL_CONFIGURATION
							case CODE_CRM.SET_WALL_CONFIGURATION:
								// The JSON value replaces MainWall.Wall before writeWallConfig
								// stores it. A parse failure leaves the previous configuration in
								// place and replies ERROR.
								if((FlagActivationCRM)&&(Mode != 7))
								{
									try
									{
										MainWall.Wall = MainWall.GetJSON_Object(CRMMessage.value);
										MainWall.writeWallConfig();
										SendCRM_ErrorWarning("cmd",CODE_CRM.SET_WALL_CONFIGURATION,"SET_WALL_CONFIGURATION","OK");
										Console.WriteLine("SET_WALL_CONFIGURATION : OK");
									}
									catch
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.SET_WALL_CONFIGURATION,"SET_WALL_CONFIGURATION","ERROR");
										Console.WriteLine("ERROR : SET_WALL_CONFIGURATION");
									}
								}
								else
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_WALL_CONFIGURATION,"SET_WALL_CONFIGURATION","ERROR");
									Console.WriteLine("ERROR : SET_WALL_CONFIGURATION : ERROR Activation or Lic");
								}
							break;
							//GET_WALL_STATUS
							case CODE_CRM.GET_WALL_STATUS:
								try
								{
									// The current wall configuration is serialised back to JSON
									// and sent as the reply.
									string Wall_JSON = MainWall.GetJSON_String(MainWall.Wall);
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_WALL_STATUS,"GET_WALL_STATUS",Wall_JSON);
									Console.WriteLine("GET_WALL_STATUS : OK");
								}
								catch
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_WALL_STATUS,"GET_WALL_STATUS","ERROR");
									Console.WriteLine("ERROR : GET_WALL_STATUS");
								}
							break;
							//WRITE_BOOTLOADER
							case CODE_CRM.WRITE_BOOTLOADER:
								try
								{
									// The two fields are passed in reverse order: the second field
									// becomes the first argument. This call runs on the receive
									// thread, and a false result is reported as BUSY.
									Value = CRMMessage.value.Split(';').ToArray();
									bool WriteBootloader = RS232Port.PI_WriteBootloader(Value[1],Value[0]);
									if (WriteBootloader)
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.WRITE_BOOTLOADER,"WRITE_BOOTLOADER","OK");
									}
									else
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.WRITE_BOOTLOADER,"WRITE_BOOTLOADER","BUSY");
									}
									Console.WriteLine("WRITE_BOOTLOADER : "+WriteBootloader);
								}
								catch
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.WRITE_BOOTLOADER,"WRITE_BOOTLOADER","ERROR");
									Console.WriteLine("ERROR : WRITE_BOOTLOADER");
								}
							break;
							//GET_BOOTLOADER_STATUS
							case CODE_CRM.GET_BOOTLOADER_STATUS:
								try
								{
									// Replies "result;progress". After reporting, any result other
									// than 1 resets both values to 0, so that result is reported
									// only once; result 1 is left as it is.
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_BOOTLOADER_STATUS,"GET_BOOTLOADER_STATUS",RS232.BootloaderResult+";"+Convert.ToInt16(RS232.ProgressBootloader));
									Console.WriteLine("GET_BOOTLOADER_STATUS : "+RS232.BootloaderResult+";"+Convert.ToInt16(RS232.ProgressBootloader));
									if ((RS232.BootloaderResult != 1))
									{
										RS232.BootloaderResult = 0;
										RS232.ProgressBootloader = 0;
									}
								}
								catch
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_BOOTLOADER_STATUS,"GET_BOOTLOADER_STATUS","ERROR");
									Console.WriteLine("ERROR : GET_BOOTLOADER_STATUS");
								}
							break;
							//WALL_ACTIVATE_BOX
							case 4060:
							try
							{
								// The JSON value supplies Ssid, Password and Email, which are
								// forwarded over RS232 on a background task. OK means the JSON
								// parsed and the task started.
								ActivationClass ActivationInfo = new ActivationClass();
								ActivationInfo.ActivationConfig = ActivationInfo.GetJSON_Object(CRMMessage.value);
								Task.Run(() =>
								{
									RS232Port.PI_Send_Activation(ActivationInfo.ActivationConfig.Ssid,ActivationInfo.ActivationConfig.Password,ActivationInfo.ActivationConfig.Email);
								});
								SendCRM_ErrorWarning("cmd",4060,"WALL_ACTIVATE_BOX","OK");
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",4060,"WALL_ACTIVATE_BOX","ERROR");
							}
							break;
							//SYNC_NETWORKS_BOX
							case CODE_CRM.SYNC_NETWORKS_BOX:
								try
								{
									// The network list parsed from the JSON is forwarded over
									// RS232 on a background task. The reply does not wait for it.
									NetworksClass NetworksInfo = new NetworksClass();
									NetworksInfo.NetworksConfig = NetworksInfo.GetJSON_Object(CRMMessage.value);
									Task.Run(() =>
									{
										RS232Port.PI_Send_Networks(NetworksInfo.NetworksConfig.NetworksINFO);
									});
									SendCRM_ErrorWarning("cmd",CODE_CRM.SYNC_NETWORKS_BOX,"SYNC_NETWORKS_BOX","OK");
								}
								catch
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.SYNC_NETWORKS_BOX,"SYNC_NETWORKS_BOX","ERROR");
								}
							break;
							//GET_LOCAL_NTP_CLIENT
							case CODE_CRM.GET_LOCAL_NTP_CLIENT:
							try
							{
								// Any failure here is swallowed, and no reply is sent.
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_LOCAL_NTP_CLIENT,"GET_LOCAL_NTP_CLIENT",SettingLocal.Local_NTP_Cient.ToString());
							}
							catch
							{ }
							break;
							//SET_LOCAL_NTP_CLIENT
							case CODE_CRM.SET_LOCAL_NTP_CLIENT:
							try
							{
								// Convert.ToBoolean accepts "true" or "false" in any letter case.
								// Values such as "1" throw and get ERROR before anything is
								// switched or saved.
								bool Local_NTP_Cient = Convert.ToBoolean(CRMMessage.value);
								if(Local_NTP_Cient)
								{
									Local_NTP_Client_ON();
								}
								else
								{
									Local_NTP_Client_OFF();
								}
								SettingLocal.Local_NTP_Cient = Local_NTP_Cient;
								SettingLocal.SaveSettingLocal("Local_NTP_Cient",SettingLocal.Local_NTP_Cient.ToString());
								SendCRM_ErrorWarning("cmd",CODE_CRM.SET_LOCAL_NTP_CLIENT,"SET_LOCAL_NTP_CLIENT","OK");
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.SET_LOCAL_NTP_CLIENT,"SET_LOCAL_NTP_CLIENT","ERROR");
							}
							break;
							//SYNC_RESET_TIME
							case CODE_CRM.SYNC_RESET_TIME:
							try
							{
								// On a wall with a free bus, "SyncTime" is broadcast. TIME_SYNC is
								// then zeroed, and outside Mode 0 the sync timer restarts with a
								// random interval of 10 to 9999 ms; disabling it before the change
								// restarts the count.
								if (FlagWall)
								{
									if(RS232.FlagBuzy485CMD == false)
									{
										Task.Run(() =>
										{
											RS232Port.PI_Send_Player_CMD("0",2102,"SyncTime");
										});
									}
								}
								TIME_SYNC = 0;
								if (Mode != 0)
								{
									System.Random RND = new Random();
									TimerSyncTime.Enabled = false;
									TimerSyncTime.Interval = RND.Next(10, 10000);
									TimerSyncTime.Enabled = true;
								}
								SendCRM_ErrorWarning("cmd",CODE_CRM.SYNC_RESET_TIME,"SYNC_RESET_TIME","OK");
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.SYNC_RESET_TIME,"SYNC_RESET_TIME","ERROR");
							}
							break;
							//GET_SETTING_SPEED
							case CODE_CRM.GET_SETTING_SPEED:
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_SETTING_SPEED,"GET_SETTING_SPEED",SettingLocal.RPM_SET.ToString());
							break;
							//SET_SETTING_SPEED
							case CODE_CRM.SET_SETTING_SPEED:
							try
							{
								// On a wall, the first field goes to every device as an unsigned
								// 16-bit RPM. The else branch checks the speed against FWSetting
								// first.
								Value = CRMMessage.value.Split(';').ToArray();
								int Speed = Convert.ToInt32(Value[0]);
								if(FlagWall)
								{
									string[] DeviceNameWall = new string[1];
									DeviceNameWall[0] = RS232.DeviceName_Broadcast;
									if((Value.Length>1)&&(Value[1] == RS232.DeviceName_Broadcast.ToString()))
									{
										DeviceNameWall = new string[1];
										DeviceNameWall[0] = RS232.DeviceName_Broadcast;
									}
									Task.Run(() =>
									{
										RS232Port.PI_Set_RPM(DeviceNameWall,Convert.ToUInt16(Value[0]));
									});
								}
								else
								{
									// While RS232.FlagWaitSpeed is set, the reply is BUSY. A speed
									// that FWSetting.Check_RPM rejects gets ERROR. Both use break
									// to leave the switch before the OK reply.
									if (RS232.FlagWaitSpeed == false)
									{
										if(FWSetting.Check_RPM(Speed))
										{
											Task.Run(() =>
											{
												RS232Port.Eragon_SEND_RPM((ushort)Speed,true);
											});
										}
										else
										{
											Console.WriteLine("Set SETTING_SPEED Error = not on the list");
											SendCRM_ErrorWarning("cmd",CODE_CRM.SET_SETTING_SPEED,"SET_SETTING_SPEED","ERROR");
											break;
										}
									}
									else
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.SET_SETTING_SPEED,"SET_SETTING_SPEED","BUSY");
										break;
									}
								}
								SendCRM_ErrorWarning("cmd",CODE_CRM.SET_SETTING_SPEED,"SET_SETTING_SPEED","OK");
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.SET_SETTING_SPEED,"SET_SETTING_SPEED","ERROR");
							}
							break;
							//SET_LICENCES
							case 4067:
								try
								{
									// Four fields are applied in order: start, stop, sync and
									// demo. A bad or missing later field throws after the earlier
									// setters have already run. CheckTimeLicence runs on a
									// background task.
									string[] Lics = CRMMessage.value.Split(';').ToArray();
									LicTime.SetStartTime(Convert.ToDouble(Lics[0]));
									LicTime.SetStopTime(Convert.ToDouble(Lics[1]));
									LicTime.SetStopTimeSync(Convert.ToDouble(Lics[2]));
									LicTime.SetDemoTimeSync(Convert.ToDouble(Lics[3]));
									Task.Run(() =>
									{
										CheckTimeLicence();
									});
									Console.WriteLine("SET_LICENCES OK");
									SendCRM_ErrorWarning("cmd",4067,"SET_LICENCES","OK");
								}
								catch
								{
									Console.WriteLine("SET_LICENCES ERROR");
									SendCRM_ErrorWarning("cmd",4067,"SET_LICENCES","ERROR");
								}
							break;
							//GET_ALARM_STATUS
							case CODE_CRM.GET_ALARM_STATUS:
								try
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_ALARM_STATUS,"GET_ALARM_STATUS",Alarm_Status.ToString());
								}
								catch
								{
									
								}
							break;
							//ADD_MEDIA_TO_DATABASE
							case CODE_CRM.ADD_MEDIA_TO_DATABASE:
								try
								{
									Console.WriteLine("Start ADD_MEDIA_TO_DATABASE");
									// The media name is looked up with SearchInBase. A returned
									// hash of "-" is treated as failure.
									if(PlayList.SearchInBase(SettingLocal.FilePathForMedia,CRMMessage.value,TypeMedia.Player).hash != "-")
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.ADD_MEDIA_TO_DATABASE,"ADD_MEDIA_TO_DATABASE","OK");
										Console.WriteLine("Start ADD_MEDIA_TO_DATABASE OK");
									}
									else
									{
										SendCRM_ErrorWarning("cmd",CODE_CRM.ADD_MEDIA_TO_DATABASE,"ADD_MEDIA_TO_DATABASE","ERROR");
										Console.WriteLine("Start ADD_MEDIA_TO_DATABASE ERROR");
									}
								}
								catch
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.ADD_MEDIA_TO_DATABASE,"ADD_MEDIA_TO_DATABASE","ERROR");
									Console.WriteLine("Start ADD_MEDIA_TO_DATABASE catch ERROR");
								}
							break;
							//GET_FIRMWARE_SETTINGS
							case CODE_CRM.GET_FIRMWARE_SETTINGS:
							// Firmware settings are only reported by a standalone device. A wall
							// gets ERROR.
							if(FlagWall == false)
							{
								try
								{
									string GET_FIRMWARE_SETTINGS = SettingFW.GetJSON_String(SettingFW.FW);
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_FIRMWARE_SETTINGS,"GET_FIRMWARE_SETTINGS",GET_FIRMWARE_SETTINGS);
									Console.WriteLine("GET_FIRMWARE_SETTINGS : OK");
								}
								catch
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_FIRMWARE_SETTINGS,"GET_FIRMWARE_SETTINGS","ERROR");
									Console.WriteLine("ERROR : GET_FIRMWARE_SETTINGS");
								}
							}
							else
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_FIRMWARE_SETTINGS,"GET_FIRMWARE_SETTINGS","ERROR");
								Console.WriteLine("ERROR : GET_FIRMWARE_SETTINGS");
							}
							break;
							//GET_BRIGHTNESS
							case CODE_CRM.GET_BRIGHTNESS:
							try
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_BRIGHTNESS,"GET_BRIGHTNESS",SettingLocal.Brightness.ToString());
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_BRIGHTNESS,"GET_BRIGHTNESS","ERROR");
								Console.WriteLine("ERROR : GET_BRIGHTNESS");
							}
							break;
							//SET_BRIGHTNESS
							case CODE_CRM.SET_BRIGHTNESS:
							try
							{
								// On a wall, a changed value is saved as the stored brightness and
								// the percentage is forwarded. On a standalone device, the value
								// must pass FWSetting.Check_Brightness, and then the display is
								// re-initialised with the stored colour; this branch does not save
								// the value.
								int Value_BRIGHTNESS = Convert.ToInt32(CRMMessage.value);
								if(FlagWall)
								{
									if(SettingLocal.Brightness != Convert.ToUInt16(Value_BRIGHTNESS))
									{
										SettingLocal.Brightness = Convert.ToInt16(Value_BRIGHTNESS);
										SettingLocal.SaveSettingLocal("Brightness",Convert.ToString(SettingLocal.Brightness));
									}
									Task.Run(() =>
									{
										RS232Port.PI_SetBrightness_Percent((ushort)Value_BRIGHTNESS);
									});
								}
								else
								{
									if(FWSetting.Check_Brightness(Value_BRIGHTNESS))
									{
										Display.InitBrightnessDisplay(SettingLocal.R,SettingLocal.G,SettingLocal.B);
									}
									else
									{
										// A rejected brightness replies ERROR, and break leaves
										// the switch before the OK reply.
										Console.WriteLine("Set Brightness_Percent Error = not on the list");
										SendCRM_ErrorWarning("cmd",CODE_CRM.SET_BRIGHTNESS,"SET_BRIGHTNESS","ERROR");
										break;
									}
								}
								SendCRM_ErrorWarning("cmd",CODE_CRM.SET_BRIGHTNESS,"SET_BRIGHTNESS","OK");
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.SET_BRIGHTNESS,"SET_BRIGHTNESS","ERROR");
								Console.WriteLine("ERROR : SET_BRIGHTNESS");
							}
							break;
							//CLEAR_CONTENT_BOX
							case CODE_CRM.CLEAR_CONTENT_BOX:
							try
							{
								// Wall only: every field is a device name whose content is
								// cleared. Standalone devices reply ERROR MODE and break before
								// the OK reply.
								if (FlagWall)
								{
									Value = CRMMessage.value.Split(';').ToArray();
									NameCmd = new string[1];
									NameCmd[0] = RS232.DeviceName_Broadcast;
									NameCmd = new string[Value.Length];
									for (int k = 0; k<Value.Length; k++)
									{
										NameCmd[k] = Value[k];
									}
									Task.Run(() =>
									{
										RS232Port.PI_Clear_Content(NameCmd);
									});
									Console.WriteLine("485 CLEAR_CONTENT_BOX");
									
								}
								else
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.CLEAR_CONTENT_BOX,"CLEAR_CONTENT_BOX","ERROR MODE");
									break;
								}
								SendCRM_ErrorWarning("cmd",CODE_CRM.CLEAR_CONTENT_BOX,"CLEAR_CONTENT_BOX","OK");
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.CLEAR_CONTENT_BOX,"CLEAR_CONTENT_BOX","ERROR");
								Console.WriteLine("ERROR : CLEAR_CONTENT_BOX");
							}
							break;
							//SET_PLAYLIST
							case 1014:
								// Forces "playlist.txt" through CMD_SYNC code 2014, marks the
								// player stopped and builds either the CRM or the player playlist
								// depending on whether Mode is 0.
								CMD_SYNC.code = 2014;
								CMD_SYNC.data = "playlist.txt";
								SettingLocal.PlaylistName = CMD_SYNC.data;
								FlagPlayerStop = true;
								if(Mode == 0)
								{
									CRMSetPlaylist();
								}
								else
								{
									PlayerSetPlaylist();
								}
								FlagSkipSetPlaylist = true;
								DateTime time_now = DateTime.UtcNow;
								// The start time is seconds since UTC midnight plus 10. For
								// example, 13:05:20 gives 46800+300+20+10 = 47130.
								int seconds = time_now.Hour * 3600 + time_now.Minute * 60 + time_now.Second+10;
								CMD_SYNC.Time = seconds;
							break;
							//GET_EMERGENCY_STOP
							case CODE_CRM.GET_EMERGENCY_STOP:
								try
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_EMERGENCY_STOP,"GET_EMERGENCY_STOP",SettingLocal.EmergencyStop.ToString());
								}
								catch
								{
									
								}
							break;
							//SET_EMERGENCY_STOP
							case CODE_CRM.SET_EMERGENCY_STOP:
							try
							{
								// Value is "flag;names…". The flag uses Convert.ToBoolean, so
								// "True" or "false" work and "1" throws. On a wall with only the
								// flag, the loop runs zero times and the broadcast name stays.
								Value = CRMMessage.value.Split(';').ToArray();
								if (FlagWall)
								{
									NameCmd = new string[1];
									NameCmd[0] = RS232.DeviceName_Broadcast;
									if (Value.Length>1)
									{
										NameCmd = new string[Value.Length-1];
									}
									for (int k = 0; k<Value.Length-1; k++)
									{
										NameCmd[k] = Value[k+1];
									}
									if (Convert.ToBoolean(Value[0]))
									{
										Task.Run(() =>
										{
											RS232Port.PI_Emergency_Stop_ON(NameCmd);
										});
									}
									else
									{
										Task.Run(() =>
										{
											RS232Port.PI_Emergency_Stop_OFF(NameCmd);
										});
									}
									Console.WriteLine("485 SET_EMERGENCY_STOP = "+Value[0].ToString());
								}
								else
								{
									// A standalone device saves the flag, switches the alarm on
									// (argument 100) or off, and plays a success clip on a
									// background task.
									SettingLocal.EmergencyStop = Convert.ToBoolean(Value[0]);
									SettingLocal.SaveSettingLocal("EmergencyStop",SettingLocal.EmergencyStop.ToString());
									if (SettingLocal.EmergencyStop)
									{
										Display.SetAlarm_ON(100);
									}
									else
									{
										Display.SetAlarm_OFF();
									}
									Task.Run(() =>
									{
										PlayList.SetPlayMedia(SettingLocal.FilePathForLogo,Notification.GetFileName(SettingLocal.FilePathForLogo,Notification.Settings.Success.Default,NotificationType.Success));
									});
									Console.WriteLine("SET_EMERGENCY_STOP = "+Value[0].ToString());
								}
								SendCRM_ErrorWarning("cmd",CODE_CRM.SET_EMERGENCY_STOP,"SET_EMERGENCY_STOP","OK");
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.SET_EMERGENCY_STOP,"SET_EMERGENCY_STOP","ERROR");
								Console.WriteLine("ERROR : SET_EMERGENCY_STOP");
							}
							break;
							//GET_SYNC_TIME
							case CODE_CRM.GET_SYNC_TIME:
							try
							{
								// The receive thread waits one second before reading the sync
								// time.
								Thread.Sleep(1000);
								string GET_SYNC_TIME = Get_TimeSync();
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_SYNC_TIME,"GET_SYNC_TIME",GET_SYNC_TIME);
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_SYNC_TIME,"GET_SYNC_TIME","ERROR");
								Console.WriteLine("ERROR : GET_SYNC_TIME");
							}
							break;
							//GET_TIME_ZONE
							case CODE_CRM.GET_TIME_ZONE:
							try
							{
								// An empty time-zone string is treated as a failure and answered
								// with ERROR.
								string GET_TIME_ZONE = Get_TimeZone();
								if(GET_TIME_ZONE != "")
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_TIME_ZONE,"GET_TIME_ZONE",GET_TIME_ZONE);
								}
								else
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.GET_TIME_ZONE,"GET_TIME_ZONE","ERROR");
									Console.WriteLine("ERROR : GET_TIME_ZONE");
								}
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.GET_TIME_ZONE,"GET_TIME_ZONE","ERROR");
								Console.WriteLine("ERROR : GET_TIME_ZONE");
							}
							break;
							//SET_TIME_ZONE
							case CODE_CRM.SET_TIME_ZONE:
							try
							{
								// Only the first ';' field is used as the zone name.
								string[] ValueTIME_ZONE = CRMMessage.value.Split(';');
								if(Set_TimeZone(ValueTIME_ZONE[0]))
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_TIME_ZONE,"SET_TIME_ZONE","OK");
								}
								else
								{
									SendCRM_ErrorWarning("cmd",CODE_CRM.SET_TIME_ZONE,"SET_TIME_ZONE","ERROR");
									Console.WriteLine("ERROR : SET_TIME_ZONE");
								}
							}
							catch
							{
								SendCRM_ErrorWarning("cmd",CODE_CRM.SET_TIME_ZONE,"SET_TIME_ZONE","ERROR");
								Console.WriteLine("ERROR : SET_TIME_ZONE");
							}
							break;
							
						}
					}
					catch{ }
				}
			}
			// The whole message must be exactly "CONNECTED". The connection flags and both CRM
			// timers are switched on first.
			if (Message == "CONNECTED")
			{
				FlagConnectCRM = true;
				FlagStartCRM = true;
				TimerStatisticCRM.Enabled = true;
				TimerMonitorCRM.Enabled = true;
				// The power-on log entry is sent only on the first connection after FlagDeviceOn
				// was set, and then the flag is cleared.
				if(FlagDeviceOn)
				{
					SendCRM_ErrorWarning("log",1001,"MONITOR_TURNED_ON","0.69.49");
					FlagDeviceOn = false;
				}
				// Raw messages queued while disconnected are sent in order, and the queue is
				// cleared afterwards.
				foreach(string MSG in SocketChatClient.MessageCRM)
				{
					ServisCRM.Send(MSG);
				}
				SocketChatClient.MessageCRM.Clear();
				// Stored status codes are reported as errors, and the WIFI_HOST code is reported
				// as a command. Codes 3006 to 3008 send nothing. MessageCRM is not cleared in this
				// method, so the same codes are sent again on each later CONNECTED.
				foreach (int E in MessageCRM)
				{
					switch (E)
					{
						case CODE_CRM.ERROR_JTAG:
							//ERROR JTAG
							SendCRM_ErrorWarning("error",CODE_CRM.ERROR_JTAG,"ERROR_JTAG","");
						break;
						case CODE_CRM.ERROR_UPDATE_FPGA:
							//ERROR UPDATE FPGA
							SendCRM_ErrorWarning("error",CODE_CRM.ERROR_UPDATE_FPGA,"ERROR_UPDATE_FPGA","");
						break;
						case CODE_CRM.ERROR_I2C:
							//ERROR I2C
							SendCRM_ErrorWarning("error",CODE_CRM.ERROR_I2C,"ERROR_I2C","");
						break;  
						case 3006:
							//ERROR FAN

						break;  
						case 3007:
							//ERROR DISPLAY

						break;  
						case 3008:
							//ERROR HALL

						break;  
						case CODE_CRM.ERROR_FPGA_KEY:
							//ERROR FPGA KEY
							SendCRM_ErrorWarning("error",CODE_CRM.ERROR_FPGA_KEY,"ERROR_FPGA_KEY","");
						break;
						case CODE_CRM.WIFI_HOST:
							//answerWiFiHost
							SendCRM_ErrorWarning("cmd",CODE_CRM.WIFI_HOST,"WIFI_HOST","");
						break;
					}
				}
			}
			// On "DISCONNECTED", the timers stop, and after 500 ms StartCRM is called on this same
			// thread to reconnect.
			if (Message == "DISCONNECTED")
			{
				FlagConnectCRM = false;
				TimerStatisticCRM.Enabled = false;
				TimerMonitorCRM.Enabled = false;
				Thread.Sleep(500);
				StartCRM();
			}
		}

		/// <summary>
		/// Returns true only when folder+name resolves to a path under folder. Any exception, such
		/// as from invalid path characters, returns false.
		/// </summary>
		private static bool IsPathInFolder(string folder, string name)
		{
			try
			{
				// Appending "x" and taking the directory gives folder's own full path without a
				// trailing separator. This assumes folder ends with a separator: without one, the
				// parent directory becomes the base.
				string baseDir = Path.GetDirectoryName(Path.GetFullPath(folder + "x"));
				string fullPath = Path.GetFullPath(folder + name);
				// The separator is added back so that a sibling such as "/data/media2/a" does not
				// pass a base of "/data/media". With folder "/data/media/", the name "a.mp4"
				// passes and "../other/a.mp4" fails. The Ordinal comparison is case-sensitive.
				return fullPath.StartsWith(baseDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
			}
			catch
			{
				return false;
			}
		}
	}
}
