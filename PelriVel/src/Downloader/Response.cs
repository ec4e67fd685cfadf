namespace PelriVel.Downloader
{
    /// <summary>
    /// The outcome of one chunk request: the chunk data with its MD5 hash, an error, or a cancel.
    /// </summary>
    public sealed class Response
    {
        public ResponseResult Result { get; }

        public int Index { get; }

        public byte[] Data { get; }

        public byte[] Hash { get; }

        public string Message { get; }

        private Response(ResponseResult result, int index, byte[] data, byte[] hash, string message)
        {
            Result = result;
            Index = index;
            Data = data;
            Hash = hash;
            Message = message;
        }

        public static Response Ok(int index, byte[] data, byte[] hash) =>
            new Response(ResponseResult.Ok, index, data, hash, null);

        public static Response Error(string message) =>
            new Response(ResponseResult.Error, -1, null, null, message);

        public static Response Canceled(int index) =>
            new Response(ResponseResult.Canceled, index, null, null, "Canceled");
    }
}
