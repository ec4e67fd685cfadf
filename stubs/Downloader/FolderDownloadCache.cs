// Stand-in for the Downloader library (not served), written from its callers:
// keeps downloaded chunks in a folder, one file a chunk (hash length, hash, data), so an
// interrupted download goes on from the chunks it already has.
using System;
using System.IO;
using System.Linq;
using PelriVel;
using PelriVel.Downloader;

namespace Downloader
{
    public class FolderDownloadCache : IDownloadCache
    {
        private readonly object _lock = new object();

        public string CachePath { get; }

        public TimeSpan CleanTimeout { get; }

        public FolderDownloadCache(CacheConfig config)
        {
            CachePath = config.CachePath;
            CleanTimeout = config.CleanTimeout;
            Directory.CreateDirectory(CachePath);
        }

        private static string Key(string taskId) => Utilities.ComputeMd5Hash(taskId).GetHexHash();

        private string GetPath(string taskId, int index) => Path.Combine(CachePath, $"{Key(taskId)}_{index}.chunk");

        private string[] GetFiles(string taskId = null)
            => Directory.GetFiles(CachePath, (taskId == null ? "*" : Key(taskId)) + "_*.chunk");

        public int Count()
        {
            lock (_lock) return GetFiles().Length;
        }

        public bool Exists(string taskId, int index)
        {
            lock (_lock) return File.Exists(GetPath(taskId, index));
        }

        public Response Load(string taskId, int index)
        {
            byte[] bytes;
            lock (_lock) bytes = File.ReadAllBytes(GetPath(taskId, index));
            var hashLength = BitConverter.ToInt32(bytes, 0);
            return Response.Ok(index, bytes.AsSpan(4 + hashLength).ToArray(), bytes.AsSpan(4, hashLength).ToArray());
        }

        public void Save(string taskId, Response response)
        {
            var hash = response.Hash ?? Array.Empty<byte>();
            var bytes = BitConverter.GetBytes(hash.Length).Concat(hash).Concat(response.Data).ToArray();
            lock (_lock) File.WriteAllBytes(GetPath(taskId, response.Index), bytes);
        }

        public void Remove(string taskId, int index)
        {
            lock (_lock) File.Delete(GetPath(taskId, index));
        }

        public int RemoveWithId(string taskId) => RemoveWithId(taskId, _ => true);

        public int RemoveWithId(string taskId, Predicate<int> indexFilter)
        {
            lock (_lock)
            {
                var removed = 0;
                foreach (var file in GetFiles(taskId))
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    if (indexFilter(int.Parse(name.Substring(name.LastIndexOf('_') + 1))))
                    {
                        File.Delete(file);
                        removed++;
                    }
                }

                return removed;
            }
        }

        public void Drop() => Clear();

        public void Clear()
        {
            lock (_lock)
            {
                foreach (var file in GetFiles())
                {
                    File.Delete(file);
                }
            }
        }

        public void CleanUpOldItems()
        {
            lock (_lock)
            {
                foreach (var file in GetFiles().Where(f => DateTime.UtcNow - File.GetLastWriteTimeUtc(f) > CleanTimeout))
                {
                    File.Delete(file);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
