/*
 * Stores items of T by string ID: get, add, remove, clear, shrink and enumerate them, then dispose
 * the repository.
 */
using System;
using System.Collections.Generic;

namespace PelriVel
{
    public interface IInfoRepository<T> : IDisposable
    {
        T Get(string id);
        void Add(T item);
        void Remove(string id);
        void Clear();
        void Shrink();
        IEnumerable<T> GetAll();
    }
}
