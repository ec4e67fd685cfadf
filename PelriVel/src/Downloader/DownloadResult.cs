namespace PelriVel.Downloader
{
    public sealed class DownloadResult
    {
        public ResponseResult Result { get; }

        public string Message { get; }

        /// <summary>
        /// How many chunk downloads were repeated.
        /// </summary>
        public int RedownloadCount { get; }

        public int ReadyChunkCount { get; }

        /// <summary>
        /// Values are stored as given; nothing relates the two counts to each other or to Result.
        /// </summary>
        public DownloadResult(ResponseResult result, string message, int redownloadCount, int readyChunkCount)
        {
            Result = result;
            Message = message;
            RedownloadCount = redownloadCount;
            ReadyChunkCount = readyChunkCount;
        }
    }
}
