namespace PelriVel
{
    public interface IPackageCache : ICache
    {
        /// <summary>
        /// The file system the cached packages live on.
        /// </summary>
        System.IO.Abstractions.IFileSystem FileSystem { get; }

        /// <summary>
        /// Entries are looked up by package name.
        /// </summary>
        PackageCacheItem Get(string packageName);

        /// <summary>
        /// Adds a package by its file path.
        /// </summary>
        void Add(string path);
        
        void Remove(string packageName);
    }
}
