/*
 * Pairs package info with a path string, both set once in the constructor.
 */
namespace PelriVel
{
    public class PackageCacheItem
    {
        public IPackageInfo Info { get; }

        public string Path { get; }

        public PackageCacheItem(IPackageInfo info, string path)
        {
            Info = info;
            Path = path;
        }
    }
}
