/*
 * A message exchanged with the core, tagged by its CmdType.
 */
namespace PelriVel
{
    public interface ICoreMessage
    {
        CmdType Type { get; }
    }
}
