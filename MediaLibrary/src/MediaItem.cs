using System;
using PelriVel;

namespace MediaLibrary
{
    /// <summary>
    /// One media file of the library, stored in LiteDB by MediaInfoRepository; the private setters
    /// and the parameterless constructor let the database map it.
    /// </summary>
    public class MediaItem : IMediaItem
    {
        public string Path { get; private set; } = "";
        public bool IsUserMedia { get; private set; }
        public string Name { get; private set; } = "";
        public string CoreName { get; private set; } = "";
        public string Id { get; private set; } = "";
        public string Hash { get; private set; } = "";
        public string Codec { get; private set; } = "";
        public int SizeKb { get; private set; }
        public bool Signed { get; private set; }
        public TimeSpan Length { get; private set; }
        public string AdditionalInfo { get; private set; } = "";

        /// <summary>
        /// A record with no file behind it has size 0: a placeholder, or media whose file is gone.
        /// </summary>
        public bool Exists => SizeKb > 0;

        public MediaItem()
        {
        }

        /// <summary>
        /// Short form: codec empty, length zero, not signed.
        /// </summary>
        public MediaItem(string path, bool isUserMedia, string name, string coreName, string id, int sizeKb, string hash,
            string additionalInfo = "")
            : this(path, isUserMedia, name, coreName, id, hash, "", sizeKb, false, TimeSpan.Zero, additionalInfo)
        {
        }

        /// <summary>
        /// Null strings become empty.
        /// </summary>
        public MediaItem(string path, bool isUserMedia, string name, string coreName, string id, string hash,
            string codec, int sizeKb, bool signed, TimeSpan length, string additionalInfo)
        {
            Path = path ?? "";
            IsUserMedia = isUserMedia;
            Name = name ?? "";
            CoreName = coreName ?? "";
            Id = id ?? "";
            Hash = hash ?? "";
            Codec = codec ?? "";
            SizeKb = sizeKb;
            Signed = signed;
            Length = length;
            AdditionalInfo = additionalInfo ?? "";
        }

        public IMediaItem With(string newPath = null,
            bool? newIsUserMedia = null,
            string newName = null,
            string newCoreName = null,
            string newId = null,
            TimeSpan? newLength = null,
            int? newSizeKb = null,
            string newHash = null,
            bool? newSigned = null,
            string newCodec = null,
            string newAdditionalInfo = null)
        {
            return new MediaItem(newPath ?? Path, newIsUserMedia ?? IsUserMedia, newName ?? Name,
                newCoreName ?? CoreName, newId ?? Id, newHash ?? Hash, newCodec ?? Codec, newSizeKb ?? SizeKb,
                newSigned ?? Signed, newLength ?? Length, newAdditionalInfo ?? AdditionalInfo);
        }

        public MediaInfo GetInfo() => new MediaInfo(Name, Id, Length, SizeKb, Hash, Signed, Codec, AdditionalInfo);
    }
}
