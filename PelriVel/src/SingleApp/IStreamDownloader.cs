/*
 * Downloads a content stream to a path asynchronously, with an optional hash.
 */
using System.IO;
using System.Threading.Tasks;

namespace PelriVel.SingleApp
{
    public interface IStreamDownloader
    {
        Task Download(Stream contentStream, string path, string hash = null);
    }
}
