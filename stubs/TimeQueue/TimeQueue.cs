// Stand-in for the TimeQueue library (not served), written from its callers:
// a queue that keeps only the items added within a time window, or only the last N items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace TimeQueue
{
    public class TimeQueue<T> : ITimeQueue<T>
    {
        private readonly Queue<(long Ticks, T Item)> _items = new Queue<(long Ticks, T Item)>();
        private readonly TimeSpan? _lifetime;
        private readonly int? _capacity;

        /// <summary>Keeps the items added within the last <paramref name="lifetime"/>.</summary>
        public TimeQueue(TimeSpan lifetime)
        {
            _lifetime = lifetime;
        }

        /// <summary>Keeps the last <paramref name="capacity"/> items.</summary>
        public TimeQueue(int capacity)
        {
            _capacity = capacity;
        }

        public int Count => _items.Count;

        public void Add(T item, bool update = true)
        {
            _items.Enqueue((Stopwatch.GetTimestamp(), item));
            if (update)
            {
                Update();
            }
        }

        public void Update()
        {
            if (_lifetime.HasValue)
            {
                long now = Stopwatch.GetTimestamp();
                while (_items.Count > 0 && Stopwatch.GetElapsedTime(_items.Peek().Ticks, now) > _lifetime.Value)
                {
                    _items.Dequeue();
                }
            }
            if (_capacity.HasValue)
            {
                while (_items.Count > _capacity.Value)
                {
                    _items.Dequeue();
                }
            }
        }

        public void Clear() => _items.Clear();

        public IEnumerator<T> GetEnumerator() => _items.Select(i => i.Item).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
