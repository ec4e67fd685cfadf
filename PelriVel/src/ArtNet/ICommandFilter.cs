/*
 * Produces one CommandSet from a previous set and a current set.
 */
namespace PelriVel.ArtNet
{
    public interface ICommandFilter
    {
        CommandSet FilterCommands(CommandSet previousSet, CommandSet currentSet);
    }
}
