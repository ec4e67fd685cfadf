using System.Collections.Generic;
using System.Linq;

namespace MediaLibrary
{
    /// <summary>
    /// Items kept in memory under their id; every call is synchronized.
    /// </summary>
    public sealed class InMemoryRepository<T> where T : class
    {
        private readonly Dictionary<string, T> _items = new Dictionary<string, T>();

        /// <summary>
        /// An item with the same id is replaced.
        /// </summary>
        public void Add(string id, T item)
        {
            lock (_items)
            {
                _items[id] = item;
            }
        }

        /// <summary>
        /// Returns null when no item has this id.
        /// </summary>
        public T Get(string id)
        {
            lock (_items)
            {
                return _items.TryGetValue(id, out var item) ? item : null;
            }
        }

        public List<T> GetAll()
        {
            lock (_items)
            {
                return _items.Values.ToList();
            }
        }

        /// <summary>
        /// Returns null when the repository is empty.
        /// </summary>
        public T First()
        {
            lock (_items)
            {
                return _items.Values.FirstOrDefault();
            }
        }

        public void Remove(string id)
        {
            lock (_items)
            {
                _items.Remove(id);
            }
        }

        public void Clear()
        {
            lock (_items)
            {
                _items.Clear();
            }
        }
    }
}
