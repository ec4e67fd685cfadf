/*
 * Takes a CommandSet and acts on it, returning a Task to await.
 */
using System.Threading.Tasks;

namespace PelriVel.ArtNet
{
    public interface IArtNetServiceController
    {
        Task HandleCommands(CommandSet commands);
    }
}
