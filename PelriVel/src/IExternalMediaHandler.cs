/*
 * Returns a media path by ID and adds media asynchronously from AddMediaItemArgs.
 */
using System.Threading.Tasks;

namespace PelriVel
{
    public interface IExternalMediaHandler
    {
        string GetMediaPath(string id);
        Task<DownloadedMediaHandlerResult> AddMedia(AddMediaItemArgs args);
    }
}
