/*
 * Activates a wall asynchronously for a given email address.
 */
using System.Threading.Tasks;

namespace PelriVel.Box
{
    public interface IBoxWallActivator
    {
        Task ActivateWall(string email);
    }
}
