// Stand-in for the Downloader library (not served), written from its callers:
// downloads a file over HTTP in byte ranges of chunkSizeKb; the size comes from the answer's
// Content-Length, each chunk's MD5 from the named response header (in hex).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HttpClientWrapper;
using PelriVel;
using PelriVel.Downloader;
using PelriVel.Platform;

namespace Downloader
{
    public class HttpDownloadStrategy : IDownloadStrategy
    {
        private readonly IHttpClient _httpClient;
        private readonly TimeSpan _timeout;
        private readonly IHeaderGenerator _headerGenerator;
        private readonly string _hashHeaderName;
        private long _size;

        public string Uri { get; }

        public int ChunkSizeKb { get; }

        public HttpDownloadStrategy(string uri, int chunkSizeKb, IHttpClient httpClient, TimeSpan timeout,
                                    IHeaderGenerator headerGenerator, string hashHeaderName)
        {
            Uri = uri;
            ChunkSizeKb = chunkSizeKb;
            _httpClient = httpClient;
            _timeout = timeout;
            _headerGenerator = headerGenerator;
            _hashHeaderName = hashHeaderName;
        }

        public static DownloadStrategyFactory Factory(IHttpClient httpClient, TimeSpan timeout, IHeaderGenerator headerGenerator, string hashHeaderName)
            => (uri, chunkSizeKb) => new HttpDownloadStrategy(uri, chunkSizeKb, httpClient, timeout, headerGenerator, hashHeaderName);

        private long ChunkSize => ChunkSizeKb * 1024L;

        public async Task<int> GetChunkCount()
        {
            using (var response = await _httpClient.GetAsync(Uri, HttpCompletionOption.ResponseHeadersRead, _timeout, _headerGenerator.GenerateHeaders()).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                _size = response.Content.Headers.ContentLength ?? throw new HttpRequestException("No Content-Length in the answer");
                return (int)((_size + ChunkSize - 1) / ChunkSize);
            }
        }

        public IRequest GetRequest(int chunkIndex) => new HttpChunkRequest(this, chunkIndex);

        public bool IsReponseOk(Response response) => response.Data.IsHashOk(response.Hash);

        private sealed class HttpChunkRequest : IRequest
        {
            private readonly HttpDownloadStrategy _strategy;

            public int Index { get; }

            public string TaskId => _strategy.Uri;

            public HttpChunkRequest(HttpDownloadStrategy strategy, int index)
            {
                _strategy = strategy;
                Index = index;
            }

            public Task<Response> Download(CancellationToken token) => RequestExtensions.DownloadWrapper(() => DownloadInner(token));

            private async Task<Response> DownloadInner(CancellationToken token)
            {
                if (token.IsCancellationRequested)
                {
                    return Response.Canceled(Index);
                }

                var start = Index * _strategy.ChunkSize;
                var end = Math.Min(start + _strategy.ChunkSize, _strategy._size) - 1;
                var headers = _strategy._headerGenerator.GenerateHeaders().Append(("Range", $"bytes={start}-{end}")).ToArray();
                using (var response = await _strategy._httpClient.GetAsync(_strategy.Uri, _strategy._timeout, headers).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return Response.Error($"Chunk response error, status is {response.StatusCode}");
                    }

                    if (!response.Headers.TryGetValues(_strategy._hashHeaderName, out IEnumerable<string> values)
                        && !response.Content.Headers.TryGetValues(_strategy._hashHeaderName, out values))
                    {
                        return Response.Error($"Can't find {_strategy._hashHeaderName} header");
                    }

                    var data = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    return Response.Ok(Index, data, Utilities.GetByteHash(values.First()));
                }
            }
        }
    }
}
