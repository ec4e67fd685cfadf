/*
 * Resets the device asynchronously.
 */
using System.Threading.Tasks;

namespace PelriVel
{
    public interface IResetable
    {
        Task ResetDevice();
    }
}
