// Stand-in for the ArtNet library's ArtNet.Crm (not served), written from its callers:
// passes on only the channels whose value changed since the last packet (the colour's three together).
using System.Collections.Generic;
using System.Linq;
using PelriVel.ArtNet;

namespace ArtNet.Crm
{
    public sealed class CommandFilter : ICommandFilter
    {
        /// <summary>
        /// With no previous set every channel counts as changed.
        /// </summary>
        public CommandSet FilterCommands(CommandSet previousSet, CommandSet currentSet)
        {
            var changes = currentSet.Commands
                .Where(c => previousSet == null
                            || !previousSet.Commands.TryGetValue(c.Key, out var previous)
                            || previous != c.Value)
                .ToDictionary(c => c.Key, c => c.Value);
            // The colour is set as one, so a change in one of its channels passes on all three.
            var color = new[] { ArtNetChannels.Red, ArtNetChannels.Green, ArtNetChannels.Blue };
            if (color.Any(changes.ContainsKey))
            {
                foreach (var channel in color.Where(currentSet.Commands.ContainsKey))
                {
                    changes[channel] = currentSet.Commands[channel];
                }
            }

            return new CommandSet(changes);
        }
    }
}
