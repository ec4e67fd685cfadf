/*
 * An immutable package descriptor. It serves both as downloadable package metadata (id, chunk
 * count, size, and forced and delayed flags) and as a name-and-version package record.
 */
namespace PelriVel
{
	public class UpdateServicePackageInfo : IPlatformDownloadPackageInfo, IPackageInfo
	{
		public string Id { get; }
		public string Name { get; }
		public string Version { get; }
		public int ChunkCount { get; }
		public int Size { get; }
		public bool IsForced { get; }
		public bool IsDelayed { get; }

		public UpdateServicePackageInfo(
		string id,
		string name,
		string version,
		int chunkCount,
		int size,
		bool isForced,
		bool isDelayed)
		{
			Id = id;
			Name = name;
			Version = version;
			ChunkCount = chunkCount;
			Size = size;
			IsForced = isForced;
			IsDelayed = isDelayed;
		}
	}
}
