/*
 * Wraps a deferred HTTP call as one downloadable chunk. Download passes DownloadInner through
 * RequestExtensions.DownloadWrapper. DownloadInner awaits the response, requires a success status
 * and a Content-MD5 header, then returns the body bytes and the decoded hash under this request's
 * Index. Cancellation is checked before sending, after the response arrives and after the body
 * stream opens, and a cancelled token returns Canceled at any of these points.
 */
using Downloader;
using System;
using System.IO;
using System.Linq;
using PelriVel;
using PelriVel.Downloader;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

namespace PlatformService
{
	public class PlatformRequest : IRequest
	{
		/// <summary>
		/// The factory runs only inside DownloadInner, so building a PlatformRequest sends nothing
		/// and each Download call issues a new HTTP request.
		/// </summary>
		private readonly Func<Task<HttpResponseMessage>> _responseTaskFunc;

		public int Index { get; }

		public string TaskId { get; }

		public PlatformRequest(int index, Func<Task<HttpResponseMessage>> responseTaskFunc, string taskId)
		{
			this._responseTaskFunc = responseTaskFunc;
			this.Index = index;
			this.TaskId = taskId;
		}

		public Task<Response> Download(CancellationToken token) => RequestExtensions.DownloadWrapper(() => this.DownloadInner(token));

		private async Task<Response> DownloadInner(CancellationToken token)
		{
			if (token.IsCancellationRequested)
			{
				return Response.Canceled(this.Index);
			}
			Task<HttpResponseMessage> task = this._responseTaskFunc();
			using (HttpResponseMessage response = await task.ConfigureAwait(false))
			{
				if (token.IsCancellationRequested)
				{
					return Response.Canceled(this.Index);
				}
				if (!response.IsSuccessStatusCode)
				{
					return Response.Error($"Chunk response error, status is {response.StatusCode}");
				}
				// Only the first Content-MD5 value is used, and a missing or empty header ends the
				// download with an error before the body is read.
				string chunkHash = response.Content.Headers.TryGetValues("Content-MD5", out IEnumerable<string> hashValues) ? hashValues.FirstOrDefault<string>() : null;
				if (string.IsNullOrEmpty(chunkHash))
				{
					return Response.Error("Can't find Content-MD5 header");
				}
				byte[] byteHash;
				byteHash = Utilities.GetByteHash(chunkHash);
				using (Stream responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
				{
					if (token.IsCancellationRequested)
					{
						return Response.Canceled(this.Index);
					}
					// The whole body is buffered in memory before Ok pairs it with the header
					// hash.
					byte[] data = await responseStream.GetData().ConfigureAwait(false);
					return Response.Ok(this.Index, data, byteHash);
				}
			}
		}
	}
}
