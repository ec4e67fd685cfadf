/*
 * Matches asynchronous waiters to responses that arrive later under the same key.
 * CreateResponseHandler queues a completion source for each call and awaits it with a timeout.
 * HandleResponse dequeues the oldest waiter for the key and completes it, so responses reach
 * waiters in first-in, first-out order. A reader-writer lock guards the shared dictionary of
 * queues, and a waiter that times out removes itself before throwing TimeoutException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace PelriVel
{
    [PublicAPI]
    public sealed class RequestHandler<TKey, TResult> : IRequestHandler<TKey, TResult>
    {
        public TimeSpan DefaultTimeout { get; }
        /// <summary>
        /// Keys are never removed, so a key keeps an empty queue once its waiters are served.
        /// </summary>
        private readonly Dictionary<TKey, Queue<TaskCompletionSource<TResult>>> _requestDictionary;
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        public RequestHandler(TimeSpan defaultTimeout)
        {
            // The assertion runs only in debug builds.
            System.Diagnostics.Debug.Assert(defaultTimeout > TimeSpan.Zero);
            DefaultTimeout = defaultTimeout;
            _requestDictionary = new Dictionary<TKey, Queue<TaskCompletionSource<TResult>>>();
        }

        public Task<TResult> CreateResponseHandler(TKey cmdCode) => CreateResponseHandler(cmdCode, DefaultTimeout);

        public async Task<TResult> CreateResponseHandler(TKey cmdCode, TimeSpan timeout)
        {
            System.Diagnostics.Debug.Assert(timeout > TimeSpan.Zero);
            var completionSource = new TaskCompletionSource<TResult>();
            try
            {
                _lock.EnterWriteLock();
                if (_requestDictionary.TryGetValue(cmdCode, out var queue))
                {
                    queue.Enqueue(completionSource);
                }
                else
                {
                    _requestDictionary[cmdCode] = new Queue<TaskCompletionSource<TResult>>(new[]
                    {
                        completionSource
                    });
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            // MaxValue means waiting without limit and skips Task.Delay, which rejects a span that
            // large.
            if (timeout == TimeSpan.MaxValue)
            {
                return await completionSource.Task.ConfigureAwait(false);
            }

            var timeoutTask = Task.Delay(timeout);
            await Task.WhenAny(completionSource.Task, timeoutTask).ConfigureAwait(false);
            // The source may complete at the same moment as the delay, so its own state, not which
            // task won, decides the outcome.
            if (completionSource.Task.IsCompleted)
            {
                return completionSource.Task.Result;
            }

            // Removes this request's own source from the queue; if a response already took it,
            // its result is set right after the lock is released.
            if (!TryRemoveWaiter(cmdCode, completionSource))
            {
                return await completionSource.Task.ConfigureAwait(false);
            }
            throw new TimeoutException();
        }

        private bool TryRemoveWaiter(TKey cmdCode, TaskCompletionSource<TResult> completionSource)
        {
            try
            {
                _lock.EnterWriteLock();
                if (!_requestDictionary.TryGetValue(cmdCode, out var queue) || !queue.Contains(completionSource))
                {
                    return false;
                }

                // Queue has no removal by item, so it is rebuilt without this source, keeping the
                // others in order.
                _requestDictionary[cmdCode] = new Queue<TaskCompletionSource<TResult>>(queue.Where(source => source != completionSource));
                return true;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void HandleResponse(TKey cmdCode, TResult result)
        {
            TaskCompletionSource<TResult> tcs;
            try
            {
                _lock.EnterWriteLock();
                // An unknown key throws KeyNotFoundException and an empty queue throws
                // InvalidOperationException; both are wrapped.
                tcs = _requestDictionary[cmdCode].Dequeue();
            }
            catch (Exception ex)
            {
                throw new Exception("Response came, but no one is waiting for it", ex);
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            // The result is set outside the lock, so continuations that SetResult runs
            // synchronously cannot run while the lock is held.
            tcs.SetResult(result);
        }

        public bool ContainsHandler(TKey cmdCode)
        {
            try
            {
                _lock.EnterReadLock();
                // True even when the key's queue is empty, since keys outlive their waiters.
                return _requestDictionary.ContainsKey(cmdCode);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }


        public void Dispose()
        {
            _lock.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
