using System;

namespace CyvoLin
{
    /// <summary>
    /// Game configuration the wall loads for its RS485 algorithm.
    /// </summary>
    public class Casino
    {
        public static Algorithm485 Game;

        public Casino(int Algorithm)
        {
            Game = (Algorithm485)Algorithm;
            Console.WriteLine("Casino = " + Game);
        }
    }
}
