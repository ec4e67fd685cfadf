/*
 * Types for a software update transfer. AppPackage describes one package by id, name, version,
 * size and forced flag, with value equality over all five fields. UpdateUploadArgs bundles the
 * packages to send with a cancellation token, a progress reporter and a connect timeout.
 * FinishUpdateMessage reports the upload result, the install result and the installation log, with
 * both enums serialized by member name.
 */
using JetBrains.Annotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel.SingleApp
{
    public class AppPackage : IPackageInfo, IForcedFlag, System.IEquatable<AppPackage>
    {
        public bool IsForced { get; }

        public string Name { get; }

        public string Version { get; }

        public string PackageId { get; }

        public int Size { get; }

        /// <summary>
        /// Builds PackageId as name + ";" + version and marks the package not forced; name "core"
        /// with version "2.1" gives "core;2.1", and a null name gives ";2.1".
        /// </summary>
        public AppPackage(string name, string version, int size)
            : this(name + ";" + version, false, name, version, size)
        { }

        /// <summary>
        /// Json.NET uses this constructor when reading, so a serialized PackageId and IsForced are
        /// kept rather than rebuilt from name and version.
        /// </summary>
        [JsonConstructor]
        public AppPackage(string packageId, bool isForced, string name, string version, int size)
        {
            PackageId = packageId;
            IsForced = isForced;
            Name = name;
            Version = version;
            Size = size;
        }

        /// <summary>
        /// All five fields must match; string.Equals here compares ordinally and accepts null on
        /// either side.
        /// </summary>
        private static bool EqualsInternal(AppPackage left, AppPackage right)
        {
            return left.IsForced == right.IsForced
                   && string.Equals(left.Name, right.Name)
                   && string.Equals(left.Version, right.Version)
                   && string.Equals(left.PackageId, right.PackageId)
                   && left.Size == right.Size;
        }

        public virtual bool Equals(AppPackage other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return EqualsInternal(this, other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            // The GetType check keeps a subclass instance from equaling a base AppPackage through
            // Equals(object); Equals(AppPackage) has no such check.
            return GetType() == obj.GetType() && EqualsInternal(this, (AppPackage)obj);
        }

        public override int GetHashCode()
        {
            var hash = IsForced.GetHashCode();
            hash = (hash * 397) ^ (Name?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (Version?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (PackageId?.GetHashCode() ?? 0);
            // Size is folded in as its raw int value; overflow in the multiplications wraps in the
            // default unchecked context.
            hash = (hash * 397) ^ Size;
            return hash;
        }
    }

    public class UpdateUploadArgs
    {
        public System.Collections.Generic.IReadOnlyList<AppPackage> Packages { get; }

        public System.Threading.CancellationToken Token { get; }

        public System.Progress<float> Progress { get; }

        public System.TimeSpan ConnectTimeout { get; }

        public UpdateUploadArgs(
            System.Collections.Generic.IReadOnlyList<AppPackage> packages,
            System.TimeSpan? connectTimeout = null,
            System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
        {
            Packages = packages;
            Token = token;
            // Each instance creates its own Progress<float>, so callers subscribe to its
            // ProgressChanged event; handlers are posted to the synchronization context captured
            // here at construction.
            Progress = new System.Progress<float>();
            // A null timeout becomes TimeSpan.MaxValue.
            this.ConnectTimeout = connectTimeout ?? System.TimeSpan.MaxValue;
        }
    }

    public class FinishUpdateMessage
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public DataUploadResult Result { get; }

        [JsonConverter(typeof(StringEnumConverter))]
        public PackageInstallResult InstallResult { get; }

        public string InstallationLog { get; }

        public string Message { get; }

        public FinishUpdateMessage([NotNull] DataUploadResult result, PackageInstallResult installResult, [NotNull] string installationLog, [NotNull] string message)
        {
            this.Result = result;
            this.InstallResult = installResult;
            this.InstallationLog = installationLog;
            this.Message = message;
        }
    }
}
