namespace PelriVel.Platform
{
    /// <summary>
    /// A package of a platform update task; a Size of 0 means the platform gave no size.
    /// </summary>
    public sealed class UpdatePackageInfo : IPackageInfo
    {
        public string PackageId { get; }

        public string Name { get; }

        public string Version { get; }

        public int Size { get; }

        public bool IsForced { get; }

        public bool IsDelayed { get; }

        public UpdatePackageInfo(string packageId, string name, string version, int size, bool isForced, bool isDelayed)
        {
            PackageId = packageId;
            Name = name;
            Version = version;
            Size = size;
            IsForced = isForced;
            IsDelayed = isDelayed;
        }
    }
}
