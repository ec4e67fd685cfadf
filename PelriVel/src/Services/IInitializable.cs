/*
 * Async Initialize contract inherited by services such as IMediaPlayer, ITimer and IService.
 */
using System.Threading.Tasks;

namespace PelriVel.Services
{
    public interface IInitializable
    {
        Task Initialize();
    }
}
