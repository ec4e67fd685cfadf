namespace PelriVel.Downloader
{
    /// <summary>
    /// A chunk received from an upload connection with its hex MD5 hash.
    /// </summary>
    public sealed class Chunk
    {
        public byte[] Data { get; }

        public string Hash { get; }

        public Chunk(byte[] data, string hash)
        {
            Data = data;
            Hash = hash;
        }
    }
}
