/*
 * Disposable cache of Response items keyed by task id and chunk index. It supports count, lookup,
 * save, drop, and removal by index, by id, or by id with an index filter.
 */
using System;

namespace PelriVel.Downloader
{
    public interface IDownloadCache : ICache, IDisposable
    {
        int Count();

        bool Exists(string taskId, int index);

        Response Load(string taskId, int index);

        void Remove(string taskId, int index);

        int RemoveWithId(string taskId);

        int RemoveWithId(string taskId, Predicate<int> indexFilter);

        void Save(string taskId, Response response);

        void Drop();
    }
}
