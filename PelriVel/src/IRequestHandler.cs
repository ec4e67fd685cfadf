/*
 * Disposable handler keyed by command code. CreateResponseHandler returns a Task for a code, with
 * a given or default timeout, and HandleResponse delivers a result for a code.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel
{
    public interface IRequestHandler<TKey, TResult> : IDisposable
    {
        TimeSpan DefaultTimeout { get; }

        Task<TResult> CreateResponseHandler(TKey cmdCode, TimeSpan timeout);

        Task<TResult> CreateResponseHandler(TKey cmdCode);

        void HandleResponse(TKey cmdCode, TResult result);

        bool ContainsHandler(TKey cmdCode);
    }
}
