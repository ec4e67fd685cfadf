/*
 * Drives a display controller on an I2C bus through register reads and writes. It covers colour,
 * the indicator LED, the segment circle, blinking, the rotation sector, rotor speed,
 * remote-control input, the alarm threshold, key upload and identity reads, plus JTAG programming
 * of the FPGA. Most methods skip the bus, or return fixed values, when windows_OR_linux is true or
 * ErrorI2C is set. Register 4 holds shared flag bits that are changed by read-modify-write under
 * Reg4Lock. Multi-byte registers are big-endian, so bytes are swapped around BitConverter. Colour
 * and angle changes are saved to SettingLocal.xml.
 */
using System;
using System.Threading;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using I2C_LIB;
using System.Timers;

namespace CyvoLin
{
    public class I2C_Display
    {
        //=====Переменные I2C дисплея=======
        public string I2CName = "/dev/i2c-3";
        public int I2CAddress = 0x17;
        /// <summary>
        /// Cached colour. InitBrightnessDisplay compares against these to decide whether the
        /// settings file must be rewritten, and ReadBrightnessDisplay refreshes them from registers
        /// 0-2.
        /// </summary>
        public byte R;
        public byte G;
        public byte B;
        /// <summary>
        /// Last integer angle accepted by Rotation and saved to SettingLocal.xml; a repeat of the
        /// same angle skips the file write.
        /// </summary>
        public int Angle = 0;
        /// <summary>
        /// Rotation wraps angles by 360 once and then clamps them into ±RotationMax; clamped values
        /// are cast to int, so they end at ±179.
        /// </summary>
        public float RotationMax = (float)179.5;
        public RC RemoteControl;
        /// <summary>
        /// Must be true for BlinkOn to act and for OnOff to toggle rather than force blinking off.
        /// </summary>
        public bool FlagVLC = false;
        /// <summary>
        /// Display_ON follows bit 1 of register 4 as written by BlinkOn, BlinkOff and OnOff.
        /// Display_OFF is changed only by OnOff and, while true, makes BlinkOn do nothing.
        /// </summary>
        public bool Display_ON;
        public bool Display_OFF;
        /// <summary>
        /// Last speed computed by ReadRemoteController; 0 means the value was outside 470-2000.
        /// </summary>
        public float rpmI2C = 0;
        public System.Timers.Timer TimerLed;//Индикатор таймер
        /// <summary>
        /// Set when an I2C failure is detected: an exception in DisplayInit or ResetHDMI, or a bus
        /// handle of -1. Nothing in this class clears it, and once it is set most operations here
        /// become no-ops.
        /// </summary>
        public bool ErrorI2C = false;//Ошибка I2C
        /// <summary>
        /// Filled by ReadPowerRay; each bit is an inverted status bit for one channel, so 1 marks a
        /// fault.
        /// </summary>
        public byte Error_3V = 0;//бит 0 - 3139.70 бит 1 - 3139.168 бит 2-5139.70 бит 3-3139.168
        public byte Error_5V = 0;//бит 0 - 3156.70
        public byte Error_ray_braked = 0;//бит 0 - ray 0
        /// <summary>
        /// True by default, which makes nearly every method skip the bus and return fixed values;
        /// it must be set false before the hardware is used.
        /// </summary>
        public bool windows_OR_linux = true;//Flag для запуска на PC
        /// <summary>
        /// Phase of the indicator blink, flipped on every timer tick.
        /// </summary>
        bool FlagLed = true;
        /// <summary>
        /// Serialises the read-modify-write of register 4 among this instance's methods, including
        /// the timer callback, which runs on a thread-pool thread.
        /// </summary>
        private readonly object Reg4Lock = new object();
        /// <summary>
        /// Shared by all instances. Rotation scales angles against half of it, and СircleOFF writes
        /// it as the sector.
        /// </summary>
        public static short Sector = 1024;
        /// <summary>
        /// Replaced by the value read from registers 16-17 in ResetHDMI and written back by
        /// СircleOn.
        /// </summary>
        public short SectorLogo = 1024;//Cегмент демонстрирующий логотип
        /// <summary>
        /// Static flag that is raised while WriteFPGA_XSVF runs.
        /// </summary>
        public static bool WriteFPGA = false;
        /// <summary>
        /// Concatenated directly with "SettingLocal.xml", so a directory value needs its trailing
        /// separator.
        /// </summary>
        public string FilePathForSettingLocal = "";
        /// <summary>
        /// Overwritten by ReadVersionFPGA with the byte at register 14.
        /// </summary>
        public byte VersionBoard = 2;//Для специального ресета платы - не ресетить при ошибках 24 и 25 - плата 2 версии или выше чем 2 версия не нужно  сбрасывать
        //***************************


        public I2C_Display(string PathForRC)
        {
            // The remote-control decoder is built from PathForRC; ReadRemoteController fills its
            // RCControl state.
            RemoteControl = new RC(PathForRC);
            
            //Таймер индикации
            TimerLed = new System.Timers.Timer(300);//период срабатывания 1 раз в 300 мс
            // The timer is created stopped; IdentificatorLed_ON starts it and IdentificatorLed_OFF
            // stops it. With AutoReset it fires every 300 ms, so one on/off cycle of the LED lasts
            // 600 ms.
            TimerLed.Elapsed += new ElapsedEventHandler(OnTimerLedEvent);//Ивент при срабатывании
            TimerLed.AutoReset = true;//Автоперезагрузка
            TimerLed.Enabled = false;//Выключить таймер
        }

        //***************Инициализация лампочки на плате*************** 
        public void IdentificatorLed_ON()
        {
            // Blinking starts only on hardware with no recorded I2C error.
            if (!windows_OR_linux && !ErrorI2C)
            {
                TimerLed.Enabled = true;//Включить таймер
            }
        }
        public void IdentificatorLed_OFF()
        {
            // The LED is switched off explicitly because stopping the timer leaves it in whatever
            // phase the last tick set.
            LedOff();//Выклюить лампочку
            TimerLed.Enabled = false;//Выключить таймер
        }

        private void OnTimerLedEvent(object source, ElapsedEventArgs e)//Ивент при срабатывании таймера
        {
            // Each tick flips the phase and does one read-modify-write of bit 0 of register 4
            // through LedOn or LedOff.
            FlagLed = !FlagLed;//Переключить флаг
            if (FlagLed == true)
            {
                LedOff();//Выключить лампочку   
            }
            else
            {
                LedOn();
            }
        }

        //***************Инициализация дисплея***************  
        public bool DisplayInit(byte R, byte G, byte B)
        {// 9FF** 0Ah  7Fh  FFh В mRS232
            // The steps run in this order: ResetHDMI refreshes SectorLogo, СircleOFF writes the
            // default sector, then the colour and the stored Angle are sent. An exception escaping
            // a step sets ErrorI2C and returns false. ResetHDMI and the file part of
            // InitBrightnessDisplay catch their own exceptions.
            try
            {
                if (!windows_OR_linux && !ErrorI2C)
                {
                    ResetHDMI();//Пауза после будет примрено 1 сек Сброс HDMI чипа        
                    СircleOFF();//Выкл сегментный круг
                    InitBrightnessDisplay(R, G, B);//Инициалтзация яркость дисплея при запуске
                    Rotation(Angle);//Поворот сегментов
                }
            }
            catch (Exception)
            {
                ErrorI2C = true;
                return false;
            }
            return true;
        }

        //Circle
        public void СircleOFF()//Сделал в одну строку которая свободна (можно было пересылать без отправки запросов)
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                // Register 4 is read and written under the lock so that concurrent flag changes,
                // such as the LED timer, are not lost. Masking with 0xFB and then 0xCB clears bits
                // 2, 4 and 5 together; for example 0x3F becomes 0x0B, then 0x8B once bit 7 is set.
                lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = i2c.ReadBytes(I2CAddress, 4, 1);//Read the legacy 4 byte causes no RC update
                    buf[0] = (byte)((buf[0] & 0xFB) & 0xCB);//11111011
                    buf[0] = (byte)(buf[0] | 0x80);
                    i2c.WriteByte(I2CAddress, 4, buf[0]);//Write 
                }
                // The default sector is written through SetSector after the lock is released.
                SetSector(Sector);
            }
        }

        public void СircleOn()
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                // The logo sector goes out before the circle bit is enabled. Bit 2 is then written
                // twice, first with bit 7 set and then with bit 7 cleared; for example 0x00 gives
                // writes of 0x84 and then 0x04.
                SetSector(SectorLogo);//Глобально выставить сектор который нужно вывести на экран
                lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = i2c.ReadBytes(I2CAddress, 4, 1);//Read the legacy 4 byte causes no RC update
                    buf[0] = (byte)(buf[0] | 0x04);//00000100
                    buf[0] = (byte)(buf[0] | 0x80);
                    i2c.WriteByte(I2CAddress, 4, buf[0]);//Write
                    buf[0] = (byte)(buf[0] & 0x7F);
                    i2c.WriteByte(I2CAddress, 4, buf[0]);//Write
                }
            }
        }

        //Led_Hol
        public void Led_Hol_ON()
        {
            // Sets bit 3 of register 4, together with bit 7; Led_Hol_OFF clears the same bit.
            if (!windows_OR_linux && !ErrorI2C)
            {
                lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = i2c.ReadBytes(I2CAddress, 4, 1);//Read the legacy 4 byte causes no RC update
                    buf[0] = (byte)(buf[0] | 0x08);//00001000
                    buf[0] = (byte)(buf[0] | 0x80);
                    i2c.WriteByte(I2CAddress, 4, buf[0]);//Write
                }
            }
        }

        public void Led_Hol_OFF()
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = i2c.ReadBytes(I2CAddress, 4, 1);//Read the legacy 4 byte causes no RC update
                    buf[0] = (byte)(buf[0] & 0xF7);//11110111
                    buf[0] = (byte)(buf[0] | 0x80);
                    i2c.WriteByte(I2CAddress, 4, buf[0]);//Write
                }
            }
        }

        public void ResetHDMI()
        {
            try
            {
                // Exceptions are caught here: they set ErrorI2C and return, so later calls skip
                // the bus.
                if (!windows_OR_linux && !ErrorI2C)
                {
                    byte[] buf;
                    lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                    {
                        buf = i2c.ReadBytes(I2CAddress, 4, 1);//Прочитать флаги
                        buf[0] = (byte)(buf[0] | 0x80);//Бит 7 отвечает за обновление данных с контроллера - разрешить обноление
                        i2c.WriteByte(I2CAddress, 4, buf[0]);//Записать измененые флаги 
                        // The command goes to register 3 after the bit-7 flag is written.
                        // Registers 16-17 are then read in the same lock and bus session.
                        i2c.WriteByte(I2CAddress, 3, 0x02);//Дать команду на обновление информации
                        //Получить информацию
                        buf = i2c.ReadBytes(I2CAddress, 16, 2);//Получить сектор
                    }

                    // The sector arrives high byte first. Swapping the bytes lets BitConverter
                    // read them on a little-endian host, so 0x04, 0x00 becomes 1024.
                    byte bufer;
                    bufer = buf[0];
                    buf[0] = buf[1];
                    buf[1] = bufer;
                    SectorLogo = BitConverter.ToInt16(buf, 0);//устанавливаем прочитанный с контроллера сектор
                    Console.WriteLine("SectorLogo = " + SectorLogo);
                }
            }
            catch
            {
                ErrorI2C = true;
                return;
            }
        }

        /// <summary>
        /// Unlike most methods here, this makes no windows_OR_linux or ErrorI2C check, so callers
        /// must use it only on hardware. It writes 0x04 to register 3, the same code WriteKey sends
        /// around a key upload.
        /// </summary>
        public void ResetDNA()
        {
            using (I2CBus i2c = I2CBus.Open(I2CName))
            {
                i2c.WriteByte(I2CAddress, 3, 0x04);//Дать команду на обновление информации
            }
        }

        /// <summary>
        /// Also unchecked against windows_OR_linux and ErrorI2C; it writes 0x08 to register 3.
        /// </summary>
        public void SetDiagnostic()
        {
            using (I2CBus i2c = I2CBus.Open(I2CName))
            {
                i2c.WriteByte(I2CAddress, 3, 0x08);//Установить флаг перехода Standby
            }
        }

        //Cектор
        public void SetSector(short Sector)
        {
            // Sends the sector as two separate byte writes without Reg4Lock: the high byte goes to
            // register 16 and the low byte to 17. On a little-endian host 1024 yields [0x00,
            // 0x04], so register 16 receives 0x04.
            if (!windows_OR_linux && !ErrorI2C)
            {
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] bufer = new byte[2];//Буфер массива
                    bufer = BitConverter.GetBytes(Sector);//переводим сектор в массив байт
                    i2c.WriteByte(I2CAddress, 16, bufer[1]);//старший байт
                    i2c.WriteByte(I2CAddress, 17, bufer[0]);//младший байт            
                }
            }
        }
           
        //*************Яркость дисплея*************        
        public void InitBrightnessDisplay(byte ColoR, byte ColoG, byte ColoB)
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                // The settings file is rewritten only when the colour differs from the cached R, G
                // and B. Values are stored as lowercase hex without padding, so 170 becomes "aa"
                // and 5 becomes "5".
                if ((R != ColoR) || (G != ColoG) || (ColoB != B))
                {
                    try
                    {
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.Load(FilePathForSettingLocal + "SettingLocal.xml");

                        foreach (XmlNode xnode in xDoc.DocumentElement)
                        {
                            if (xnode.Name == "R")
                            {
                                xnode.InnerText = Convert.ToString(ColoR, 16);

                            }
                            if (xnode.Name == "G")
                            {
                                xnode.InnerText = Convert.ToString(ColoG, 16);
                            }
                            if (xnode.Name == "B")
                            {
                                xnode.InnerText = Convert.ToString(ColoB, 16);
                            }
                        }
                        using (StreamWriter sw = new StreamWriter(FilePathForSettingLocal + "SettingLocal.xml"))
                        {
                            xDoc.Save(sw);  // TextWriter
                            sw.Flush();
                        }
                        // The cached fields, MainClass.SettingLocal and both FiltrRGB_Brightness
                        // copies are updated only after the save and Fsync succeed. Any exception
                        // in this block is swallowed, leaving the caches unchanged, so the next
                        // call tries the file again.
                        MainClass.Fsync();
                        R = ColoR;
                        G = ColoG;
                        B = ColoB;
                        MainClass.SettingLocal.R = R;
                        MainClass.SettingLocal.G = G;
                        MainClass.SettingLocal.B = B;
                        FiltrRGB_Brightness.Display.R = ColoR;
                        FiltrRGB_Brightness.Display.G = ColoG;
                        FiltrRGB_Brightness.Display.B = ColoB;
                        FiltrRGB_Brightness.StempRGB.R = FiltrRGB_Brightness.Display.R;
                        FiltrRGB_Brightness.StempRGB.G = FiltrRGB_Brightness.Display.G;
                        FiltrRGB_Brightness.StempRGB.B = FiltrRGB_Brightness.Display.B;

                        if (MainClass.ServisCRM != null)
                        {
                            MainClass.SendCRM_ErrorWarning("log", 1011, "SET_COLOR", R.ToString() + ";" + G.ToString() + ";" + B.ToString());
                        }
                    }
                    catch (Exception) { }
                }

                // The colour is sent on every call, even when unchanged: four bytes from register
                // 0 in B, G, R order, followed by 0x01.
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = new byte[4];
                    buf[0] = ColoB;
                    buf[1] = ColoG;
                    buf[2] = ColoR;
                    buf[3] = 0x01;//Записать в остальные регистры
                    i2c.WriteBytes(I2CAddress, 0, buf);
                }
            }
        }

        public void InitBrightnessDisplay2(byte ColoR, byte ColoG, byte ColoB)
        {
            // Sends the colour like InitBrightnessDisplay but saves nothing and leaves R, G, B and
            // StempRGB untouched; only FiltrRGB_Brightness.Display is updated.
            if (!windows_OR_linux && !ErrorI2C)
            {
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = new byte[4];
                    buf[0] = ColoB;
                    buf[1] = ColoG;
                    buf[2] = ColoR;
                    buf[3] = 0x01;//Записать в остальные регистры
                    i2c.WriteBytes(I2CAddress, 0, buf);
                    FiltrRGB_Brightness.Display.R = ColoR;//Обновить текущее значение RGB
                    FiltrRGB_Brightness.Display.G = ColoG;
                    FiltrRGB_Brightness.Display.B = ColoB;
                }                
            }
        }

        public void LockBrightnessDisplay()
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                // Writes 0 to register 4, clearing every flag bit there (LED, blink, circle, bit 3
                // and bit 7) instead of changing one.
                lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                {                   
                    byte[] buf = new byte[1];                
                    buf[0] = (byte)0x00;                 
                    i2c.WriteBytes(I2CAddress, 4, buf);                  
                }
            }
        }

        public byte[] ReadBrightnessDisplay()
        {
            byte[] buf;
            if (!windows_OR_linux && !ErrorI2C)
            {
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    // Registers 0-2 hold B, G and R in that order; the array is returned in the
                    // same order after the fields are updated.
                    buf = i2c.ReadBytes(I2CAddress, 0, 3);//Считать цветовые переменные
                }
                B = buf[0];
                G = buf[1];
                R = buf[2];
                return buf;
            }
            else
            {
                // Without hardware, the same fixed colour is cached and returned.
                B = 255;
                G = 170;
                R = 170;
                buf = new byte[3];
                buf[0] = 255;
                buf[1] = 170;
                buf[2] = 170;
                return buf;
            }
        }

        //*************Обороты ротора===================
        public float Read_RPM_NEW()
        {
            try
            {
                byte[] buf;
                float result = 0;
                if (!windows_OR_linux && !ErrorI2C)
                {
                    using (I2CBus i2c = I2CBus.Open(I2CName))
                    {
                        // Register 0x26 packs two parameters: the high nibble plus 8 gives ClkNum,
                        // and the low nibble plus 4 gives F. On a little-endian host the four-byte
                        // ToInt32 conversions just yield these byte values, so 0x00 gives ClkNum 8
                        // and F 4.
                        buf = i2c.ReadBytes(I2CAddress, 0x26, 1);
                    }
                    int ClkNum = BitConverter.ToInt32(new byte[] { (byte)((buf[0] >> 4) + 8), 0, 0, 0 }, 0);
                    int F = BitConverter.ToInt32(new byte[] { (byte)((buf[0] & 0xF) + 4), 0, 0, 0 }, 0);
                    using (I2CBus i2c = I2CBus.Open(I2CName))
                    {
                        buf = i2c.ReadBytes(I2CAddress, 0x0A, 2);
                    }
                    // The 16-bit count at 0x0A-0x0B is big-endian and is swapped before
                    // conversion.
                    byte tmp = buf[1];
                    buf[1] = buf[0];
                    buf[0] = tmp;
                    uint ReadRPM = BitConverter.ToUInt16(buf, 0);

                    // Speed = 60,000,000 × F / (count × 1.28 × ClkNum). With ClkNum 8, F 4 and
                    // count 35000 this is 240,000,000 / 358,400 ≈ 669.6. The integer product stays
                    // within int range for every F up to 19. A zero count gives float infinity,
                    // not an exception.
                    result = (60 * 1000 * 1000) * F / (ReadRPM * 1.28f * ClkNum);
                    // A set low-speed bit forces the result to 0 whatever the count.
                    if (ReadLowSpeed())
                        result = 0;
                }
                else
                {
                    result = 670;
                }
                return result;
            }
            catch
            {
                // Any I2C exception yields 0 without setting ErrorI2C.
                return 0;
            }
        }

        //*************Индикаторная лампочка*************
        public void LedOn()
        {
            // Sets bit 0 of register 4, plus bit 7; LedOff clears it. The indicator timer drives
            // both.
            if (!windows_OR_linux && !ErrorI2C)
            {
                lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = i2c.ReadBytes(I2CAddress, 4, 1);//Read the legacy 4 byte causes no RC update
                    buf[0] = (byte)(buf[0] | 0x01);//00000001
                    buf[0] = (byte)(buf[0] | 0x80);
                    i2c.WriteByte(I2CAddress, 4, buf[0]);//Write
                }
            }
        }

        public void LedOff()
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = i2c.ReadBytes(I2CAddress, 4, 1);//Read the legacy 4 byte causes no RC update
                    buf[0] = (byte)(buf[0] & 0xFE);//11111110
                    buf[0] = (byte)(buf[0] | 0x80);
                    i2c.WriteByte(I2CAddress, 4, buf[0]);//Write
                }
            }
        }

        /// <summary>
        /// Register 28 is written and read as a single byte without Reg4Lock; ReadRayOn returns
        /// 0xFF without hardware.
        /// </summary>
        public void WriteRayOn(byte Ray) 
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = new byte[1];
                    buf[0] = Ray;
                    i2c.WriteByte(I2CAddress, 28, buf[0]);//Write
                }
            }
        }
        public byte ReadRayOn()
        {
            byte buf;
            if (!windows_OR_linux && !ErrorI2C)
            {
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    buf = i2c.ReadBytes(I2CAddress, 28, 1)[0];
                }
                return buf;
            }
            else
            {
                return 0xFF;
            }
        }

        //*************Blink***********
        public void BlinkOn()
        {
            // Sets bit 1 of register 4, but only when FlagVLC is set and OnOff has not toggled the
            // display off.
            if (!windows_OR_linux && !ErrorI2C && FlagVLC && !Display_OFF)
            {
                lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = i2c.ReadBytes(I2CAddress, 4, 1);//Read the legacy 4 byte causes no RC update
                    buf[0] = (byte)(buf[0] | 0x02);//00000010
                    buf[0] = (byte)(buf[0] | 0x80);
                    i2c.WriteByte(I2CAddress, 4, buf[0]);//Write
                    Display_ON = true;
                }
            }
        }

        public void BlinkOff()//Сделал в одну строку которая свободна (можно было пересылать без отправки запросов)
        {
            // Clears bit 1 whatever FlagVLC is, and leaves Display_OFF as it was.
            if (!windows_OR_linux && !ErrorI2C)
            {
                lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = i2c.ReadBytes(I2CAddress, 4, 1);//Read the legacy 4 byte causes no RC update
                    buf[0] = (byte)(buf[0] & 0xFD);//11111101
                    buf[0] = (byte)(buf[0] | 0x80);
                    i2c.WriteByte(I2CAddress, 4, buf[0]);//Write
                    Display_ON = false;
                }
            }
        }

        public void OnOff()
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                if (FlagVLC)
                {
                    lock (Reg4Lock) using (I2CBus i2c = I2CBus.Open(I2CName))
                    {
                        byte[] buf = i2c.ReadBytes(I2CAddress, 4, 1);//Read the legacy 4 byte causes no RC update
                        // XOR flips bit 1 from its current register value. Display_ON is flipped
                        // alongside it and Display_OFF is kept as its opposite, so the flags stay
                        // right only if Display_ON matched the register before the call.
                        buf[0] = (byte)(buf[0] ^ 0x02);//00000010
                        Display_ON = !Display_ON;
                        Display_OFF = !Display_ON;
                        buf[0] = (byte)(buf[0] | 0x80);
                        i2c.WriteByte(I2CAddress, 4, buf[0]);//Write
                    }
                }
                else
                    BlinkOff();
            }
        }

        //*************Чтение конфигурации FPGA***********
        public byte[] ReadConfiguration()
        {
            //(1 - IPS1; 2 - IPS2; 3 - DeveloperMode; 4 - OTUS_Protect; 5 - Freckles; 6 - Wall; 7 - FPGA_ALARM0; 8 - FPGA_ALARM1; 9 - ALARM_PC_SYSTEM)
            byte[] buf;
            // Reads four bytes from register 5 and swaps each pair, so each big-endian 16-bit word
            // lands low byte first. Without hardware the fixed array {0, 4, 0, 0} is returned.
            if (!windows_OR_linux && !ErrorI2C)
            {
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    buf = i2c.ReadBytes(I2CAddress, 5, 4);//Читаем регистр один раз
                }
                byte Tmp = buf[0];
                buf[0] = buf[1];
                buf[1] = Tmp;
                Tmp = buf[2];
                buf[2] = buf[3];
                buf[3] = Tmp;
                return buf;
            }
            else
            {
                buf = new byte[4];
                buf[0] = 0;
                buf[1] = 4;
                buf[2] = 0;
                buf[3] = 0;
                return buf;
            }
        }

        public bool ReadLowSpeed()
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                byte[] buf;
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    // Bit 1 of register 3 is the low-speed flag. BitArray numbers bits from the
                    // least significant bit of the first byte, so Bits[1] is mask 0x02.
                    buf = i2c.ReadBytes(I2CAddress, 3, 1);
                }
                BitArray Bits= new BitArray(buf);
                if (Bits[1])
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Packs exactly eight bits into a byte, index 0 as the least significant bit; any other
        /// length throws ArgumentException.
        /// </summary>
        private byte ConvertToByte(BitArray bits)
        {
            if (bits.Count != 8)
            {
                throw new ArgumentException("bits");
            }
            byte[] bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        public void ReadPowerRay()
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                byte[] buf;
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    buf = i2c.ReadBytes(I2CAddress, 0x12, 5);//Читаем регистр один раз
                }
                BitArray Bits;
                BitArray BitsError3V = new BitArray(8);
                BitArray BitsError5V = new BitArray(8);
                BitArray BitsErrorRay = new BitArray(8);                
                BitArray BitsErrorRayCount = new BitArray(8);
                // The five bytes are reordered to [b2, b1, b0, b4, b3]. Bit indices 0-23 then run
                // through b2, b1 and b0 from their least significant bits, and indices 24-39
                // through b4, then b3.
                byte[] bufer = new byte[5];
                bufer[0] = buf[2];
                bufer[1] = buf[1];
                bufer[2] = buf[0];
                bufer[3] = buf[4];
                bufer[4] = buf[3];
                Bits = new BitArray(bufer);
                // для  LT3139A сравнение на выходное напряжение, 
                //MCP1826
                // AP2116
                for (int i = 31; i < 31 + 4; i++)//из бит 31-35 определяем количество лучей
                    BitsErrorRayCount[i - 31] = Bits[i];
                // The four-bit field holds a channel count minus 2; adding 2 gives the N channels
                // the loops cover. A field of 3 gives N = 5, so Error_3V takes inverted bits 0-4,
                // Error_5V bits 6-10 and Error_ray_braked bits 12-16. A field above 6 makes N
                // exceed 8. The writes into the 8-bit arrays then throw
                // ArgumentOutOfRangeException, which is not caught here.
                byte ErrorRayCount = ConvertToByte(BitsErrorRayCount);
                ErrorRayCount += 2;
                for (int i = 0; i < 0 + ErrorRayCount; i++)
                    BitsError3V[i] = !Bits[i];//0 - ok //1 - error
                for (int i = 6; i < 6 + ErrorRayCount; i++)//biterr[7]-AP2116 на 96 +-10% Sync на этом блоке sync=0- battery connected  sync=1- переключились на sync=-- battery disconnected
                    BitsError5V[i - 6] = !Bits[i];//0 - ok //1 - error
                for (int i = 12; i < 12 + ErrorRayCount; i++)//Работа привода невозможна
                    BitsErrorRay[i - 12] = !Bits[i];//0 - ok //1 - error
                Error_3V = ConvertToByte(BitsError3V);
                Error_5V = ConvertToByte(BitsError5V);
                Error_ray_braked = ConvertToByte(BitsErrorRay);
            }
        }

        public void Rotation(float anglS)
        {
            // The integer part of the request is wrapped by 360 once and clamped; the result is
            // the value saved as Angle. For example, 200 becomes -160.
            int tmp = (int)anglS;
            if (tmp > RotationMax)
                tmp = tmp - 360;
            else if (tmp < -RotationMax)
                tmp = tmp + 360;
            if (tmp > RotationMax)
                tmp = (int)RotationMax;
            if (tmp < -RotationMax)
                tmp = (int)-RotationMax;
            // The hardware angle also adds SettingLocal.Shift and is wrapped and clamped the same
            // way, so Shift changes the sector sent but not the saved Angle. With 200 and Shift
            // 30, the sum of 230 becomes -130.
            anglS = anglS + MainClass.SettingLocal.Shift;
            if (anglS > RotationMax)
                anglS = anglS - 360;
            else if (anglS < -RotationMax)
                anglS = anglS + 360;
            if (anglS > RotationMax)
                anglS = (int)RotationMax;
            if (anglS < -RotationMax)
                anglS = (int)-RotationMax;

            if (!windows_OR_linux && !ErrorI2C)
            {
                // The file is touched only when the integer angle changed. Angle is assigned
                // before the file work, so it keeps the new value even if saving fails and the
                // exception is swallowed.
                if (tmp != Angle)
                {
                    try
                    {
                        Angle = tmp;
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.Load(FilePathForSettingLocal + "SettingLocal.xml");
                        foreach (XmlNode xnode in xDoc.DocumentElement)
                        {
                            if (xnode.Name == "Angle")
                                xnode.InnerText = Convert.ToString(Angle);
                        }
                        using (StreamWriter sw = new StreamWriter(FilePathForSettingLocal + "SettingLocal.xml"))
                        {
                            xDoc.Save(sw);  // TextWriter
                            sw.Flush();
                        }
                        MainClass.Fsync();
                        Console.WriteLine("Set Angle = " + Angle);
                        if (MainClass.ServisCRM != null)
                        {
                            MainClass.SendCRM_ErrorWarning("log", 1012, "SET_SCREEN_ANGLE", Angle.ToString());
                        }
                    }
                    catch (Exception) { }
                }

                byte[] buf = new byte[2];
                UInt16 Secktor = 0;
                // RS485_Algoruthm selects the sector formula, scaled by half of Sector (512 by
                // default). For anglS -130, algorithm 1 gives 512 × 50/180 ≈ 142.2, truncated to
                // 142. The default gives 512 × 40/180 ≈ 113.8, truncated to 113, and Math.Max
                // floors angles below -170 at 0.
                switch (MainClass.SettingLocal.RS485_Algoruthm)//новый алгоритм rs485 = 1 старый алгоритм rs485 = 0
                {
                    case 1:
                       Secktor = (ushort)(((float)(Sector) / 2) * ((anglS + 180f) / 180));
                    break;
                    default:               
                       Secktor = (ushort)Math.Max(0f, ((float)(Sector) / 2) * ((anglS + 170) / 180));
                       break;
                }
                // The sector is sent big-endian as two bytes starting at register 5 in one write;
                // 142 (0x008E) goes out as 0x00, 0x8E.
                buf = BitConverter.GetBytes(Secktor);

                byte Tmp = buf[0];
                buf[0] = buf[1];
                buf[1] = Tmp;
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    i2c.WriteBytes(I2CAddress, 5, buf);//Без проверки - неуверен что двух командная запись удастся очень быстро - будет строчка with
                }
            }
        }

        public void SetAlarm_OFF()
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    byte[] buf = new byte[2];
                    buf[0] = (byte)0;
                    buf[1] = (byte)0;
                    // Registers 0x20-0x21 hold the alarm threshold. Zero is written here, and
                    // SetAlarmPorog writes computed values to the same place.
                    i2c.WriteBytes(I2CAddress, 0x20, buf);//Без проверки - неуверен что двух командная запись удастся очень быстро - будет строчка with
                }
                Console.WriteLine("SetAlarmPorog = 0" + " AlarmTime = " + 0);//Не очень верное выведение сообщения
            }
        }

        public void SetAlarm_ON(int Delay)
        {
            // Waits about Delay ms in 50 slices of Delay/50 ms. Integer division means a Delay
            // below 50 sleeps 0 ms per slice. The wait returns early without touching the alarm
            // when low speed, motor off, waiting for speed or a lost RS485 link is flagged. The
            // calling thread is blocked for the whole wait.
            for (int i = 0; i < 50; i++)//Пускай будет всегда 50 - высчитывать делей?
            {
                Thread.Sleep(Delay/50);//i2c не любит дробных значений
                if (MainClass.flagLowSpeed || RS232.Flag_Motor_Off || RS232.FlagWaitSpeed || RS232.Flag485Connect != true)//условие сброса паузы: отключают аварию, выключают двигатель, меняют настройки на которые нужна перезагрузка через главный класс
                    return;
            }
            // After a full wait, EmergencyStop chooses between arming the threshold from
            // ALARM_TIME and clearing it.
            if (MainClass.SettingLocal.EmergencyStop)
                SetAlarmPorog(MainClass.SettingLocal.ALARM_TIME);//После  ALARM_TIME будет вкл интегратор
            else
                SetAlarm_OFF();
        }

        public void SetAlarmPorog(UInt16 Time)
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                UInt16 SetAlarmPorog = 0;                
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    // ClkNum and F are decoded from register 0x26 as in Read_RPM_NEW, in the same
                    // bus session as the final write.
                    byte[] buf1 = i2c.ReadBytes(I2CAddress, 0x26, 1);
                    int ClkNum = BitConverter.ToInt32(new byte[] { (byte)((buf1[0] >> 4) + 8), 0, 0, 0 }, 0);
                    int F = BitConverter.ToInt32(new byte[] { (byte)((buf1[0] & 0xF) + 4), 0, 0, 0 }, 0);
                    // Threshold = 100 × Time / (ClkNum / 100 × F). With ClkNum 8 and F 4 the
                    // divisor is 0.32, so Time 100 gives 31250. Time 300 gives 93750, which
                    // Convert.ToUInt16 rejects with OverflowException, so the threshold becomes 0.
                    try
                    { SetAlarmPorog = Convert.ToUInt16((100 * Time) / ((float)ClkNum / 100 * F)); }
                    catch { SetAlarmPorog = 0; }                                        
                    Console.WriteLine("SetAlarmPorog = " + SetAlarmPorog + " AlarmTime = " + Time);//Не очень верное выведение сообщения
                    // Written big-endian to 0x20-0x21, like the other two-byte registers.
                    byte[] buf = BitConverter.GetBytes(SetAlarmPorog);
                    byte Tmp = buf[0];
                    buf[0] = buf[1];
                    buf[1] = Tmp;
                    i2c.WriteBytes(I2CAddress, 0x20, buf);//Без проверки - неуверен что двух командная запись удастся очень быстро - будет строчка with       
                   
                }
            }
        }

        public void ReadRemoteController()
        {
            if (!windows_OR_linux && !ErrorI2C)
            {
                byte[] buf;
                byte[] bufer2 = new byte[2];
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    // One six-byte read from register 7. Bytes 0-1 are a big-endian speed count,
                    // bytes 2-3 the big-endian NameRC, and byte 4 the code passed to
                    // CommandDecoding. Byte 5 carries the push flag in bit 7 and a 7-bit count
                    // below it.
                    buf = i2c.ReadBytes(I2CAddress, 7, 6);//Прочитать весь блок данных
                }
                bufer2[0] = buf[1];
                bufer2[1] = buf[0];
                UInt16 ReadRPM = BitConverter.ToUInt16(bufer2, 0);
                rpmI2C = ReadRPM;

                // The default formula uses SettingLocal.FPGArpmCoeff. With RS485_Algoruthm 1 it is
                // replaced by the register-0x26 formula from Read_RPM_NEW.
                rpmI2C = 60 * 1000 * 1000 / (rpmI2C * MainClass.SettingLocal.FPGArpmCoeff);

                if (MainClass.SettingLocal.RS485_Algoruthm == 1)
                {
                    byte[] buf2;
                    using (I2CBus i2c = I2CBus.Open(I2CName))
                    {
                        buf2 = i2c.ReadBytes(I2CAddress, 0x26, 1);
                    }
                    int ClkNum = BitConverter.ToInt32(new byte[] { (byte)((buf2[0] >> 4) + 8), 0, 0, 0 }, 0);
                    int F = BitConverter.ToInt32(new byte[] { (byte)((buf2[0] & 0xF) + 4), 0, 0, 0 }, 0);

                    rpmI2C = 60 * 1000 * 1000 * F / (ReadRPM * 1.28f * ClkNum);
                }

                // Results outside 470-2000 are zeroed, which also turns the infinity from a zero
                // count into 0.
                if (rpmI2C < 470)
                    rpmI2C = 0;
                if (rpmI2C > 2000)
                    rpmI2C = 0;

                if (((buf[5] >> 7) &1) == 1)
                    RemoteControl.RCControl.PushRC = true;
                else
                    RemoteControl.RCControl.PushRC = false;

                buf[5] = (byte)(buf[5] & 0x7F);

                RemoteControl.RCControl.CountRC = buf[5];//Для обрезки 7 бит   
                
                // The name and command are decoded only when the count is nonzero; otherwise the
                // previous NameRC and Comand stay in RCControl.
                if (RemoteControl.RCControl.CountRC > 0)
                {
                    bufer2[0] = buf[3];
                    bufer2[1] = buf[2];

                    RemoteControl.RCControl.NameRC = BitConverter.ToInt16(bufer2, 0);

                    RemoteControl.RCControl.Comand = RemoteControl.CommandDecoding(RemoteControl.RCControl.NameRC, buf[4]);
                }
                // The write of 1 to register 3 comes only after the whole block has been consumed.
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    buf[0] = (byte)1;
                    i2c.WriteByte(I2CAddress, 3, buf[0]);//Дать команду на обновление информации
                }
            }
            else
            {
                // Without hardware only rpmI2C is set, to 670; RCControl is left as it was.
                rpmI2C = 670;
            }
        }

        public int WriteKey(string FileKey)//Загрузить ключ прямо с диска Возврат - Все Ок - 1 Не Ок - 2
        {
            // Returns 0 when the key file is missing or unreadable, 2 when the controller rejects
            // the key, and 1 when it is accepted or there is no hardware. I2C exceptions during
            // the upload are not caught.
            if (!windows_OR_linux && !ErrorI2C)
            {
                if (System.IO.File.Exists(FileKey))
                {
                    byte[] KeyBytes;
                    try
                    {
                        KeyBytes = File.ReadAllBytes(FileKey);
                    }
                    catch
                    {
                        return 0;//Нет файла с ключем
                    }

                    //record START
                    using (I2CBus i2c = I2CBus.Open(I2CName))
                    {
                        byte[] buf = new byte[1];
                        // The upload is framed by 0x04 written to register 3 before and after it;
                        // the key bytes in between go one per write to register 0x82.
                        buf[0] = (byte)0x04;//Дать команду на обновление информации      
                        i2c.WriteBytes(I2CAddress, 3, buf);//Write

                        foreach (var t in KeyBytes)
                        {
                            buf[0] = t;
                            i2c.WriteBytes(I2CAddress, 0x82, buf);//Write                                         
                        }
                        //Write Over
                        buf[0] = (byte)0x04;//Дать команду на обновление информации      
                        i2c.WriteBytes(I2CAddress, 3, buf);//Write

                        // After a 10 ms pause, 0x07 written to register 13 starts the check, and
                        // that register reading back 0x01 means success.
                        Thread.Sleep(10);//задержка

                        buf[0] = (byte)0x07;//Команда проверка ключа
                        i2c.WriteBytes(I2CAddress, 13, buf);//Write

                        buf = i2c.ReadBytes(I2CAddress, 13, 1);//Считать флаг                
                        if (buf[0] == 0x01)
                        {
                            return 1;//Все хорошо
                        }
                        else
                        {
                            return 2;//Ошибка загрузки ключа
                        }
                    }
                }
                else
                {
                    return 0;//ключ не найден
                }
            }
            else
            {
                return 1;
            }
        }

        public string ReadDNA()
        {
            //============Read FPGA REG============
            byte[] buf = new byte[7];
            string buf2 = "";
            // The DNA comes from one of three sources: a text file when FlagWall is set, seven
            // reads through register 13 on hardware, or fixed bytes otherwise. The bytes are
            // joined as decimal numbers with ':', so {10, 27, ...} gives "10:27:...".
            if (MainClass.FlagWall)
            {
                try
                {
                    if (File.Exists(MainClass.SettingLocal.FileDNA_GPU))
                    {
                        string[] ReadNvidiaSMI = System.IO.File.ReadAllLines(MainClass.SettingLocal.FileDNA_GPU);
                        string DNA_GPU = "";
                        foreach (string buffer in ReadNvidiaSMI)
                        {
                            var ar = buffer.Split(':').ToArray();
                            ar[0] = ar[0].Replace("\t", "");
                            // Uses the first line whose text before ':' is exactly "Serial" once
                            // tabs are removed. Three characters after the colon are dropped and
                            // the rest is parsed as hex digit pairs, so "0A1B" gives bytes 10 and
                            // 27. An odd number of digits makes Substring throw, and the catch
                            // returns "error".
                            if (ar[0] == "Serial")
                            {
                                DNA_GPU = ar[1].Substring(3);
                                break;
                            }
                        }
                        if (DNA_GPU == "")
                            return "error";

                        buf = Enumerable.Range(0, DNA_GPU.Length)
                            .Where(x => x % 2 == 0)
                            .Select(x => Convert.ToByte(DNA_GPU.Substring(x, 2), 16))
                            .ToArray();
                    }
                    else
                        return "error";
                }
                catch
                {

                    return "error";
                }
            }
            else if (!windows_OR_linux && !ErrorI2C)
            {
                byte[] bufer2 = new byte[1];
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    if (i2c.busHandle == -1)
                    {
                        ErrorI2C = true;
                        return "error";
                    }
                    // Each DNA byte is selected by writing its index 0-6 to register 13 and then
                    // reading the same register back.
                    for (byte i = 0; i < 7; i++)
                    {
                        bufer2[0] = i;
                        i2c.WriteBytes(I2CAddress, 13, bufer2);//Write
                        bufer2 = i2c.ReadBytes(I2CAddress, 13, 1);
                        buf[i] = bufer2[0];
                    }
                }
            }
            else
            {
                buf[0] = 0xE9;
                buf[1] = 0x37;
                buf[2] = 0x8A;
                buf[3] = 0xE6;
                buf[4] = 0x9A;
                buf[5] = 0x62;
                buf[6] = 0x38;
            }
            // Only the first seven bytes are formatted.
            buf2 = buf[0] + "";
            for (int i = 1; i < 7; i++)
                buf2 = buf2 + ":" + buf[i];
            return buf2;
        }

        public string ReadHardware()
        {
            byte[] buf = new byte[6];
            string buf2 = "";
            
            // Wall units get six zero fields without reading anything.
            if (MainClass.FlagWall)
            {
                //У стенной нет ни какого определения - стенной все считается по умолчанию
                buf[0] = 0;
                buf[1] = 0;
                buf[2] = 0;
                buf[3] = 0;
                buf[4] = 0;
                buf[5] = 0;
            }
            else if (!windows_OR_linux && !ErrorI2C)
            {
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    if (i2c.busHandle == -1)
                    {
                        ErrorI2C = true;
                        return "error";
                    }
                    // Field 0 is the raw byte at register 14; the other five fields are bit fields
                    // taken from registers 21-22.
                    byte[] bufRead = i2c.ReadBytes(I2CAddress, 14, 1);//Прочитать 
                    buf[0] = bufRead[0];//     Количество 3139.168 
                    bufRead = i2c.ReadBytes(I2CAddress, 21, 2);//Прочитать 

                    // After the swap, bits 0-7 come from register 22 and bits 8-15 from register
                    // 21. The fields are bits 0-4 plus 1, bits 5-6 plus 2, bits 7-10 plus 2, bit
                    // 11, and bits 12-14; bit 15 is unused. With register 21 = 0x00 and register
                    // 22 = 0x0F the fields are 16, 2, 2, 0, 0.
                    byte Tmp = bufRead[0];
                    bufRead[0] = bufRead[1];
                    bufRead[1] = Tmp;

                    BitArray bits = new BitArray(bufRead);

                    BitArray bufBitArray1 = new BitArray(8);
                    BitArray bufBitArray2 = new BitArray(8);
                    BitArray bufBitArray3 = new BitArray(8);
                    BitArray bufBitArray4 = new BitArray(8);
                    BitArray bufBitArray5 = new BitArray(8);

                    for (int i = 0; i < 5; i++)//1 byte - Количество 5139.70 если указывать кол-во датчиков через без подсчета 8 бит = 0
                        bufBitArray1[i] = bits[i];

                    for (int i = 5; i < 7; i++)//2 byte - Количество 3139.708521-211LF если указывать кол-во датчиков через без подсчета 8 бит = 0
                        bufBitArray2[i - 5] = bits[i];

                    for (int i = 7; i < 11; i++)//3 byte - Количество 3139.798094 если указывать кол-во датчиков через без подсчета 8 бит = 0
                        bufBitArray3[i - 7] = bits[i];

                    bufBitArray4[0] = bits[11];//4 byte - Количество 3156.70 если указывать кол-во датчиков через без подсчета 8 бит = 0
                    for (int i = 12; i < 15; i++)//5 byte - Количество 3156.GAG 8820067 если указывать кол-во датчиков через без подсчета 8 бит = 0
                        bufBitArray5[i - 12] = bits[i];
                    buf[1] = (byte)(ConvertToByte(bufBitArray1) + 1);
                    buf[2] = (byte)(ConvertToByte(bufBitArray2) + 2);
                    buf[3] = (byte)(ConvertToByte(bufBitArray3) + 2);
                    buf[4] = ConvertToByte(bufBitArray4);
                    buf[5] = ConvertToByte(bufBitArray5);
                }
            }
            else
            {
                buf[0] = 3;
                buf[1] = 16;
                buf[2] = 7;
                buf[3] = 4;
                buf[4] = 1;
                buf[5] =  1;
            }
            // The fields are joined with ':' in decimal; register 14 = 3 with the values above
            // gives "3:16:2:2:0:0".
            buf2 = buf[0] + "";
            for (int i = 1; i < 6; i++)
                buf2 = buf2 + ":" + buf[i];
            return buf2;

        }

        public string ReadVersionFPGA()
        {
            if (!windows_OR_linux)
            {
                if (!ErrorI2C)
                {
                    string buf2 = "0.";
                    try
                    {
                        using (I2CBus i2c = I2CBus.Open(I2CName))
                        {
                            if (i2c.busHandle == -1)
                            {
                                buf2 = "error";
                                ErrorI2C = true;
                            }
                            else
                            {
                                // The version string is "0." followed by registers 14 and 15, so
                                // bytes 2 and 5 give "0.2.5". Register 14 also becomes
                                // VersionBoard. An exception returns "error" without setting
                                // ErrorI2C.
                                byte[] buf = i2c.ReadBytes(I2CAddress, 14, 2);//31397    
                                buf2 = buf2 + buf[0].ToString() + ".";
                                VersionBoard = buf[0];
                                buf2 = buf2 + buf[1].ToString();
                            }                         
                        }
                    }
                    catch
                    {
                        return "error";
                    }
                    return buf2;
                }
                else
                    return "error";
            }
            else
                return "0.0.2";
        }

        public bool WriteFPGA_XSVF(string path, string XSVF_file)
        {
            if (!windows_OR_linux)
            {
                // WriteFPGA is raised here and lowered after the final pause. This method checks
                // windows_OR_linux but not ErrorI2C.
                WriteFPGA = true;
                Console.WriteLine("======Start  WriteFPGA_XSVF======");
                Console.WriteLine(path + XSVF_file);
                int Result;
                if (System.IO.File.Exists(path + XSVF_file))
                {
                    using (JTAG jtag = new JTAG())
                    {
                        // A file named "0.xsvf" is not sent over JTAG; if it exists, the method
                        // waits 3.5 s and reports success. Other files go to JTAG.Write, where 0
                        // means success. A missing file gives result 2.
                        if (XSVF_file != "0.xsvf")
                            Result = jtag.Write(path + XSVF_file);
                        else
                        {
                            if (System.IO.File.Exists(path + XSVF_file))
                            {
                                Thread.Sleep(3500);//удален конец вайл 
                                Result = 0;
                            }
                            else
                                Result = 2;
                        }
                    }
                }
                else
                    Result = 2;
                Thread.Sleep(200);
                Console.WriteLine("======result = " + Result + "======");
                WriteFPGA = false;
                if (Result == 0)
                    return true;
                else
                    return false;
            }
            else
                return true;
        }

        public bool WIFI_HOST()
        {
            // Wall units report false without reading; otherwise the answer is bit 0 of register
            // 3.
            if(MainClass.FlagWall)
                return false;
            if (!windows_OR_linux && !ErrorI2C)
            {
                byte[] buf;
                using (I2CBus i2c = I2CBus.Open(I2CName))
                {
                    buf = i2c.ReadBytes(I2CAddress, 3, 1);
                }
                BitArray Bits = new BitArray(buf);
                if (Bits[0])
                    return true;
                else
                    return false;
            }
            else
                return false;
        }


        public bool WIFI_HOST_WALL()
        {
            try
            {
                // True only when the file's text parses as the number 1. Convert.ToByte accepts
                // surrounding whitespace, so "1\n" counts. Missing files, other values and parse
                // errors give false.
                if(File.Exists(MainClass.SettingLocal.FilePathForButton_WifiHost))
                {
                    if(Convert.ToByte(File.ReadAllText(MainClass.SettingLocal.FilePathForButton_WifiHost))==1)
                        return true;
                }
            }
            catch { }
            return false;
        }
    }
}
