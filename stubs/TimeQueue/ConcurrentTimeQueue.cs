// Stand-in for the TimeQueue library (not served), written from its callers:
// the thread-safe TimeQueue; enumeration walks a snapshot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TimeQueue
{
    public class ConcurrentTimeQueue<T> : IEnumerable<T>
    {
        private readonly TimeQueue<T> _queue;

        public ConcurrentTimeQueue(TimeSpan lifetime)
        {
            _queue = new TimeQueue<T>(lifetime);
        }

        public void Add(T item, bool update = true)
        {
            lock (_queue) _queue.Add(item, update);
        }

        public void Update()
        {
            lock (_queue) _queue.Update();
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_queue) return _queue.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
