using JetBrains.Annotations;
using Equals;
using System;

namespace PelriVel
{
    /// <summary>
    /// Предоставляет базовую информацию о версии программного обеспечения.
    /// </summary>
    [PublicAPI]
    [Equals(DoNotAddEqualityOperators = true)]
    public class PackageInfo : IPlatformDownloadPackageInfo
    {
        /// <summary>
        /// Separates name and version in file names; a name or version that contains it makes
        /// ParseFilename split at the wrong place.
        /// </summary>
        public const char NameVersionDivider = '_';
        public int ChunkSize { get; }
        public int ChunkCount { get; }
        public bool IsForced { get; }
        public bool IsDelayed { get; }
        public string Id { get; }
        public string Name { get; }
        public string Version { get; }
        public int Size { get; }
        public string Hash { get; }
        public string Format { get; }

        public PackageInfo(string id, bool isForced, bool isDelayed, string name, 
            string version, string hash, string format, 
            int chunkCount, int chunkSize, int size)
        {
            Id = id;
            Name = name;
            Hash = hash;
            Size = size;
            Format = format;
            Version = version;
            IsForced = isForced;
            IsDelayed = isDelayed;
            ChunkSize = chunkSize;
            ChunkCount = chunkCount;
        }



        /// <summary>
        ///     Генерирует имя файла по имени пакета.
        /// </summary>
        /// <param name="packageName">Имя пакета.</param>
        public static string GetFilename(string packageName, string version)
        {
            // Package "app" version "1.2" gives "app_1.2.deb".
            var result = $@"{packageName}{NameVersionDivider}{version}.deb";
            const char victimSymbol = ':';
            const char replacementSymbol = '⏐';
            // ':' is not allowed in Windows file names, so on Windows it is swapped for '⏐';
            // ParseFilename reverses this.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                result = result.Replace(victimSymbol, replacementSymbol);
            return result;
        }

        /// <summary>
        /// Пытаисе разобрать имя файла с получением информации о пакете. Исключение на неправильном имени.
        /// </summary>
        /// <param name="filename">Имя файла</param>
        /// <returns></returns>
        [NotNull]
        public static IPackageInfo ParseFilename([NotNull] string filename)
        {
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentNullException(nameof(filename));
            // The reverse of the substitution in GetFilename, so both sides agree on the same
            // platform.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                filename = filename.Replace(@"⏐", @":");
            // Only the first two pieces are used; without a divider parts[1] throws
            // IndexOutOfRangeException.
            var parts = filename.Split(NameVersionDivider);
            var name = parts[0].Trim();
            // Drops the last four characters, meaning the ".deb" extension; a second piece shorter
            // than four characters throws.
            var version = parts[1].Substring(0, parts[1].Length - 4).Trim();
            IPackageInfo result = new DefaultPackageInfo(name, version);
            return result;
        }
    }
}
