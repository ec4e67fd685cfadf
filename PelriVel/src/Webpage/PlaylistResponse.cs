/*
 * JSON payload for one playlist: its id, its name, whether it is playing, and its media items,
 * each with a name and a repeat count.
 */
using System.Collections.Generic;

namespace PelriVel.Webpage
{
    public class PlaylistResponse
    {
        public string Id { get; }
        public string Name { get; }
        public bool IsPlaying { get; }
        public IReadOnlyCollection<WebpagePlaylistMediaItem> Media { get; }

        public PlaylistResponse(string id, string name, bool isPlaying, IReadOnlyCollection<WebpagePlaylistMediaItem> media)
        {
            Id = id;
            Name = name;
            // The media collection is kept by reference, not copied.
            Media = media;
            IsPlaying = isPlaying;
        }
    }

    public class WebpagePlaylistMediaItem
    {
        public string Name { get; }
        public int Repeat { get; }

        public WebpagePlaylistMediaItem(string name, int repeat)
        {
            Name = name;
            Repeat = repeat;
        }
    }
}
