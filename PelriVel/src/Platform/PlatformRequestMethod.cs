/*
 * Delegates for async platform requests, either untyped or returning a typed HttpResponse.
 */
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public delegate Task<HttpResponse> PlatformRequestMethod();

    public delegate Task<HttpResponse<TResult>> PlatformRequestMethod<TResult>();
}
