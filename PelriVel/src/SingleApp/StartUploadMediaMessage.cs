/*
 * Immutable message that opens a media upload, carrying a possibly null filename, the media id,
 * size, hash, a token exposed through IToken and extra info text; none of these values is
 * validated.
 */
using JetBrains.Annotations;

namespace PelriVel.SingleApp
{
    public class StartUploadMediaMessage : IToken
    {
        [CanBeNull]
        public string Filename { get; }

        public string Id { get; }

        public int Size { get; }

        public string Hash { get; }

        public string Token { get; }

        public string AdditionalInfo { get; }

        public StartUploadMediaMessage(string filename, string id, int size, string hash, string token, string additionalInfo)
        {
            Filename = filename;
            Id = id;
            Size = size;
            Hash = hash;
            Token = token;
            AdditionalInfo = additionalInfo;
        }
    }
}
