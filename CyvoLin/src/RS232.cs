using System;
using System.IO.Ports;
using System.Threading;
using System.Linq;

namespace CyvoLin
{
    /// <summary>
    /// Base of the bus drivers RS485_1 and RS485_2: the serial port, its read thread and the
    /// commands a driver may override. A command the selected driver has not got does nothing.
    /// </summary>
    public class RS232
    {
        public static byte[] KeyPi;
        /// <summary>
        /// These fields are static, so every driver instance shares one copy of each.
        /// </summary>
        public static bool Flag485Connect = false;
        public static bool Flag485Sync = false;
        public static bool FlagNTP_CRM = false;
        public static int CountSetTime = 0;
        public static bool Flag_Motor_Off = false;
        public static bool FlagWaitSpeed = false;
        public static bool Flag_SET_START_SPEED = false;
        public static bool FlagBuzy485CMD = false;
        public static bool FlagWaitCMD485 = false;
        public static bool FlagDiagnostic = false;
        public static bool FlagAlarm = false;
        public static bool FlagEncript = true;
        public static bool FlagLog = false;
        public static bool FlagSend_Transmit_Key = false;
        public static int BootloaderResult = 0;
        public static float ProgressBootloader = 0;
        public static int Count_Reply = 3;
        public static int SpeedPic = -1;
        public static int SpeedPos = 0x80;
        public static int countPing = 0;
        public static string DeviceName = "";
        public static string DeviceName_Broadcast = "H-R0";

        public SerialPort _serialPort;
        public Thread readThread;
        public bool _continue;
        public string PortName = "";
        public int BaudRate = 115200;
        public float TimeDelayTx = 0;
        public int delay485 = 0;

        public RS232(bool wall, string name, string port, int baud)
        {
            // DeviceName is static, so constructing another driver changes the name that all of
            // them use.
            DeviceName = name;
            PortName = port;
            BaudRate = baud;
        }

        public void Open()
        {
            // Derived constructors must create _serialPort and readThread before this. The port is
            // opened before the thread starts because the read loop reads from it as soon as it
            // runs.
            _serialPort.Open();
            _continue = true;
            readThread.Start();
        }

        public void Close()
        {
            // Clearing _continue before Join lets the read loop leave. The port is closed only
            // after the thread has ended, so the loop never reads a closed port. A Thread can be
            // started only once, so calling Open after Close needs a new readThread.
            _continue = false;
            readThread.Join();
            _serialPort.Close();
        }

        public static double ConvertToUnixTimestamp(DateTime date)
        {
            return MainClass.ConvertToUnixTimestamp(date);
        }

        public static byte[] StringToByteArray(string hex)
        {
            // The text must have an even number of hex digits: "64ff" gives { 0x64, 0xFF }, while
            // an odd length makes the last Substring throw.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// The bool commands return false by default, so a caller sees a command the driver has not
        /// got as not carried out.
        /// </summary>
        public virtual bool Eragon_Motor_Off() { return false; }
        public virtual bool Eragon_Motor_On() { return false; }
        public virtual bool Eragon_SEND_Name(string Name) { return false; }
        public virtual bool Eragon_SET_SPEED(byte SPEED) { return false; }
        public virtual bool PI_Get_Error_Eragon(string Name) { return false; }
        public virtual bool PI_Get_Error_PIC(string Name) { return false; }
        public virtual bool PI_WriteBootloader(string HEX_File) { return false; }
        public virtual bool PI_WriteBootloader(string Name, string HEX_File) { return false; }
        public virtual void Eragon_Alarm_ON() { }
        public virtual void Eragon_SEND_Key(byte[] Key) { }
        public virtual void Eragon_SEND_RPM(float RPM, bool FlagMedia) { }
        public virtual void Eragon_Send_Error(string Name) { }
        public virtual void PIC_Get_Name() { }
        public virtual void PIC_Get_Name(string[] Name) { }
        public virtual void PIC_Send_Error(string Name) { }
        public virtual void PIC_Send_Valid_Key() { }
        public virtual void PI_Clear_Content() { }
        public virtual void PI_Clear_Content(string[] Name) { }
        public virtual void PI_Diagnostic_Off() { }
        public virtual void PI_Diagnostic_Off(string[] Name) { }
        public virtual void PI_Diagnostic_Off_Casino(string Name) { }
        public virtual void PI_Diagnostic_On() { }
        public virtual void PI_Diagnostic_On(string[] Name) { }
        public virtual void PI_Diagnostic_On_Casino(string Name) { }
        public virtual void PI_Emergency_Stop_OFF(string[] Name) { }
        public virtual void PI_Emergency_Stop_ON(string[] Name) { }
        public virtual void PI_Get_Device_Status(string Name) { }
        public virtual void PI_InitBrightnessDisplay_Casino(string Name, byte R, byte G, byte B) { }
        public virtual void PI_Motor_Off() { }
        public virtual void PI_Motor_Off(string[] Name) { }
        public virtual void PI_Motor_On() { }
        public virtual void PI_Motor_On(string[] Name) { }
        public virtual void PI_Ping(string[] Name) { }
        public virtual void PI_Power_Off() { }
        public virtual void PI_Power_Off(string[] Name) { }
        public virtual void PI_Power_On() { }
        public virtual void PI_Power_On(string[] Name) { }
        public virtual void PI_Restart_Master() { }
        public virtual void PI_SEND_Key(byte[] Key) { }
        public virtual void PI_Send_Activation(string Ssid, string Password, string Email) { }
        public virtual void PI_Send_Networks(NetworksConfigClass.StructNetwork[] Networks) { }
        public virtual void PI_Send_Player_CMD(string Name, int code, string CMD_Send) { }
        public virtual void PI_Send_Player_CMD(string Name, int code, string CMD_Send, int TimeForSync) { }
        public virtual void PI_Send_Player_CMD(string[] Name, int code, string CMD_Send) { }
        public virtual void PI_Send_Player_CMD(string[] Name, int code, string CMD_Send, int TimeForSync) { }
        public virtual void PI_SetBrightness(byte R, byte G, byte B) { }
        public virtual void PI_SetBrightness(string[] Name, byte R, byte G, byte B) { }
        public virtual void PI_SetBrightness_Percent(string[] Name, ushort Persent) { }
        public virtual void PI_SetBrightness_Percent(ushort Persent) { }
        public virtual void PI_Set_Diff_Angle(string Name, int Angle) { }
        public virtual void PI_Set_Diff_AngleF(string Name, int Angle) { }
        public virtual void PI_Set_MODE(string[] Name, byte Mode) { }
        public virtual void PI_Set_RPM(string[] Name, ushort Speed) { }
        public virtual void PI_Set_Speed(byte Speed) { }
        public virtual void PI_Set_Speed(string[] Name, byte Speed) { }
        public virtual void PI_SyncTime() { }
        public virtual void PI_Valid_Key() { }
        public virtual void Pi_Joysticks_Assemble(string Name) { }
        public virtual void Pi_Joysticks_Disassemble(string Name) { }
        public virtual void Pi_Joysticks_Down(string Name) { }
        public virtual void Pi_Joysticks_Left(string Name) { }
        public virtual void Pi_Joysticks_Right(string Name) { }
        public virtual void Pi_Joysticks_Shoot(string Name) { }
        public virtual void Pi_Joysticks_UP(string Name) { }
        public virtual void Pi_Joysticks_Zoom_IN(string Name) { }
        public virtual void Pi_Joysticks_Zoom_Out(string Name) { }
        public virtual void Pi_SetCoordinate(string Name, byte x, byte y, byte z) { }
        public virtual void Stop_Casino(string Name, byte Result1, byte Result2, byte Result3) { }
    }
}
