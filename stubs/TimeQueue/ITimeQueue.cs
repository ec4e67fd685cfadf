// Stand-in for the TimeQueue library (not served), written from its callers:
// a queue that keeps only the items added within a time window, or only the last N items.
using System.Collections.Generic;

namespace TimeQueue
{
    public interface ITimeQueue<T> : IEnumerable<T>
    {
        int Count { get; }

        /// <summary>Adds the item; with update, items past the window are dropped too.</summary>
        void Add(T item, bool update = true);

        /// <summary>Drops the items past the window.</summary>
        void Update();

        void Clear();
    }
}
