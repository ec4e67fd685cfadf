/*
 * Keeps playlist info records in memory, keyed by each record's Id, by passing every operation to
 * a generic in-memory repository.
 */
using PelriVel;
using System;
using System.Collections.Generic;

namespace MediaLibrary
{
    public sealed class PlaylistInfoInMemoryRepository : IPlaylistInfoRepository, IInfoRepository<PlaylistInfo>, IDisposable
    {
        private readonly InMemoryRepository<PlaylistInfo> _memoryRepository;

        public PlaylistInfoInMemoryRepository()
        {
            _memoryRepository = new InMemoryRepository<PlaylistInfo>();
        }

        public void Add(PlaylistInfo item)
        {
            // The key is taken from item.Id, so callers pass only the record.
            _memoryRepository.Add(item.Id, item);
        }

        public void Clear()
        {
            _memoryRepository.Clear();
        }

        public PlaylistInfo Get(string id)
        {
            return _memoryRepository.Get(id);
        }

        public IEnumerable<PlaylistInfo> GetAll()
        {
            return _memoryRepository.GetAll();
        }

        public PlaylistInfo GetFirst()
        {
            return _memoryRepository.First();
        }

        public void Remove(string id)
        {
            _memoryRepository.Remove(id);
        }

        /// <summary>
        /// Shrink and Dispose are empty, so calling them leaves the stored records in place.
        /// </summary>
        public void Shrink()
        {
        }


        public void Dispose()
        {
        }
    }
}
