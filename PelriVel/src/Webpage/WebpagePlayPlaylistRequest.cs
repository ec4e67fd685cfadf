/*
 * Immutable request to play a playlist by id from an index; unlike PlayPlaylistRequest, it has no
 * JSON attributes, time or target list.
 */
namespace PelriVel.Webpage
{
    public class WebpagePlayPlaylistRequest
    {
        public WebpagePlayPlaylistRequest(string id, int index)
        {
            this.Id = id;
            this.Index = index;
        }

        public string Id { get; }

        public int Index { get; }
    }
}
