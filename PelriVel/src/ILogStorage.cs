/*
 * A store of T records that keeps a current chunk and separate archives, with record counts and
 * kilobyte sizes for both. ArchiveCurentChunk archives the current chunk. Archives are fetched or
 * deleted either oldest first or by string ID.
 */
using System;
using System.Collections.Generic;

namespace PelriVel
{
    public interface ILogStorage<T> : IDisposable
    {
        int ArchiveCount { get; }
        int CurrentSizeKb { get; }
        int ArchivesSizeKb { get; }
        int ChunkRecordCount { get; }
        int MaxArchiveSizeKb { get; }
        string DirectoryPath { get; }
        int CurrentRecordCount { get; }
        void Add(T message);
        void Clear();
        LogArchive<T> GetOldestArchive();
        void DeleteOldestArchive();
        List<string> GetArchiveIdentifiers();
        LogArchive<T> GetArchive(string id);
        void ArchiveCurentChunk();
        bool DeleteArchive(string id);
    }
}
