/*
 * Async HTTP client for a custom CMS that fetches commands, posts command responses and downloads
 * media by id.
 */
using System.Threading.Tasks;

namespace PelriVel.CustomCms
{
    public interface ICustomCmsClient
    {
        Task<HttpResponse<CommandsResponse>> GetCommands();

        Task<HttpResponse> SendCommandResponses(CommandResponsesRequest request);

        Task<HttpResponse<CustomCmsMediaResult>> DownloadMedia(string mediaId);
    }
}
