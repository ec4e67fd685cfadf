using System;

namespace CyvoLin
{
    /// <summary>
    /// Game configuration the wall loads for its RS485 algorithm.
    /// </summary>
    public class Casino
    {
        public Casino(int Algorithm)
        {
            Console.WriteLine("Casino = " + (Algorithm485)Algorithm);
        }
    }
}
