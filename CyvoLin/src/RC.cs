using System;
using System.Collections.Generic;
using System.IO;

namespace CyvoLin
{
    /// <summary>
    /// Remote control key map: one file per remote in the RC folder, named by the remote's id,
    /// with lines "key code;command" (key code in hex).
    /// </summary>
    public class RC
    {
        public struct StructRC
        {
            public bool PushRC;
            public byte CountRC;
            public short NameRC;
            public string Comand;
        }

        public StructRC RCControl;
        private Dictionary<short, Dictionary<byte, string>> Remotes = new Dictionary<short, Dictionary<byte, string>>();

        public RC(string PathForRC)
        {
            try
            {
                foreach (string File1 in Directory.GetFiles(PathForRC))
                {
                    short Name;
                    if (!short.TryParse(Path.GetFileNameWithoutExtension(File1), out Name))
                    {
                        continue;
                    }
                    Dictionary<byte, string> Keys = new Dictionary<byte, string>();
                    foreach (string Line in File.ReadAllLines(File1))
                    {
                        string[] Part = Line.Split(';');
                        if (Part.Length > 1)
                        {
                            Keys[Convert.ToByte(Part[0].Trim(), 16)] = Part[1].Trim();
                        }
                    }
                    Remotes[Name] = Keys;
                }
            }
            catch
            {
                Console.WriteLine("Error read RC " + PathForRC);
            }
        }

        /// <summary>
        /// The command of a key of a remote, "" when the remote or key is not in the map.
        /// </summary>
        public string CommandDecoding(short NameRC, byte Key)
        {
            Dictionary<byte, string> Keys;
            string Comand;
            if (Remotes.TryGetValue(NameRC, out Keys) && Keys.TryGetValue(Key, out Comand))
            {
                return Comand;
            }
            return "";
        }
    }
}
