/*
 * Wraps a typed or untyped platform request delegate and exposes the last response info.
 */
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface IPlatformServiceRequestWrapper : IResponseInfoProvider
    {
        Task<HttpResponse<T>> WrapRequest<T>(PlatformRequestMethod<T> request);

        Task<HttpResponse> WrapRequest(PlatformRequestMethod request);
    }
}
