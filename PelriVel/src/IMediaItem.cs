/*
 * Describes one media file by ID, name, core name, codec, path, hash, kilobyte size, length and
 * flags, and returns its MediaInfo.
 */
using System;

namespace PelriVel
{
    public interface IMediaItem : IIdentifiable
    {
        TimeSpan Length { get; }
        string Name { get; }
        string CoreName { get; }
        string Codec { get; }
        string Path { get; }
        string Hash { get; }
        bool IsUserMedia { get; }
        bool Signed { get; }
        int SizeKb { get; }
        bool Exists { get; }
        string AdditionalInfo { get; }
        /// <summary>
        /// Every parameter defaults to null, so a caller passes only what it wants to change.
        /// bool?, TimeSpan? and int? let false, zero and TimeSpan.Zero be passed as real values.
        /// </summary>
        IMediaItem With(string newPath = null,
            bool? newIsUserMedia = null,
            string newName = null,
            string newCoreName = null,
            string newId = null,
            TimeSpan? newLength = null,
            int? newSizeKb = null,
            string newHash = null,
            bool? newSigned = null,
            string newCodec = null,
            string newAdditionalInfo = null);
        MediaInfo GetInfo();
    }
}
