/*
 * Kind of entity that is playing: a playlist, a video or an app.
 */
namespace PelriVel
{
    public enum PlayingEntityType
    {
        Playlist,

        Video,

        App
    }
}
