using System.Collections.Generic;

namespace PelriVel.ArtNet
{
    /// <summary>
    /// Commands decoded from one DMX packet: a value for each command channel.
    /// </summary>
    public sealed class CommandSet
    {
        public IReadOnlyDictionary<int, byte> Commands { get; }

        public CommandSet(IReadOnlyDictionary<int, byte> commands)
        {
            Commands = commands;
        }
    }
}
