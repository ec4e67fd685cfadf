/*
 * Turns a raw array of channel bytes into a CommandSet.
 */
namespace PelriVel.ArtNet
{
    public interface ICommandParser
    {
        CommandSet GetCommands(byte[] channels);
    }
}
