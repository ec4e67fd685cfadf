using System;

namespace CyvoLin
{
    /// <summary>
    /// Lowers the display brightness while the filtered temperature is high: from 75 °C the
    /// colour set by the user (StempRGB) is scaled down, to half at 90 °C and above, and it comes
    /// back when the temperature falls.
    /// </summary>
    public class FiltrRGB_Brightness
    {
        public struct RGB
        {
            public byte R;
            public byte G;
            public byte B;
        }

        /// <summary>
        /// Colour on the display now.
        /// </summary>
        public static RGB Display;
        /// <summary>
        /// Colour set by the user.
        /// </summary>
        public static RGB StempRGB;

        /// <summary>
        /// Temperature readings between two brightness checks (one check a minute).
        /// </summary>
        public int TimerCheckBrightness;
        private double Filtr = -1;
        private bool FlagLowered = false;
        private const int TempStart = 75;
        private const int TempMax = 90;

        public FiltrRGB_Brightness(int Interval, string PathSettings)
        {
            TimerCheckBrightness = Math.Max(60 / Math.Max(Interval, 1), 1);
            StempRGB.R = MainClass.SettingLocal.R;
            StempRGB.G = MainClass.SettingLocal.G;
            StempRGB.B = MainClass.SettingLocal.B;
        }

        /// <summary>
        /// Running mean of the temperature over about one check period.
        /// </summary>
        public void Calculate_Filtr(int Temperature)
        {
            if (Filtr < 0)
            {
                Filtr = Temperature;
            }
            Filtr = Filtr + (Temperature - Filtr) / TimerCheckBrightness;
        }

        public void checkTemperature()
        {
            if (Filtr >= TempStart)
            {
                double k = 1 - 0.5 * Math.Min(Filtr - TempStart, TempMax - TempStart) / (TempMax - TempStart);
                FlagLowered = true;
                MainClass.Display.InitBrightnessDisplay2((byte)(StempRGB.R * k), (byte)(StempRGB.G * k), (byte)(StempRGB.B * k));
            }
            else if (FlagLowered)
            {
                FlagLowered = false;
                MainClass.Display.InitBrightnessDisplay2(StempRGB.R, StempRGB.G, StempRGB.B);
            }
        }
    }
}
