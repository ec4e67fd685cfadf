/*
 * Request holding an optional time; Time is null when the constructor gets no argument.
 */
using System;

namespace PelriVel.SingleApp
{
    public sealed class RestorePlaylistRequest
    {
        public DateTimeOffset? Time { get; private set; }

        public RestorePlaylistRequest(DateTimeOffset? time = null)
        {
            Time = time;
        }
    }
}
