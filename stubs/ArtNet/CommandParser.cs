// Stand-in for the ArtNet library's ArtNet.Crm (not served), written from its callers:
// reads the Box's channels (ArtNetChannels) out of the DMX data.
using System.Collections.Generic;
using PelriVel.ArtNet;

namespace ArtNet.Crm
{
    public sealed class CommandParser : ICommandParser
    {
        /// <summary>
        /// Channels beyond the end of a short packet are left out.
        /// </summary>
        public CommandSet GetCommands(byte[] channels)
        {
            var commands = new Dictionary<int, byte>();
            foreach (var channel in ArtNetChannels.All)
            {
                if (channel <= channels.Length)
                {
                    commands[channel] = channels[channel - 1];
                }
            }

            return new CommandSet(commands);
        }
    }
}
