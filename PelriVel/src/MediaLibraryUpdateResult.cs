/*
 * Result of a media library update: the items still to download and whether free space was judged
 * sufficient.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace PelriVel {
	public class MediaLibraryUpdateResult {
		public IReadOnlyList<DownloadMediaItem> MediaToDownload { get; }
		public bool IsEnoughFreeSpace { get; }

		public MediaLibraryUpdateResult(IReadOnlyList<DownloadMediaItem> mediaToDownload, bool isEnoughFreeSpace) {
			MediaToDownload   = mediaToDownload;
			IsEnoughFreeSpace = isEnoughFreeSpace;
		}
	}
}
