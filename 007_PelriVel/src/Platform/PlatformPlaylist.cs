using System;
using System.Collections.Generic;
using Equals;
using Newtonsoft.Json.Linq;

namespace PelriVel.Platform
{
    /// <summary>
    /// Equality covers Items, Synchronized and Key.
    /// </summary>
    [Equatable]
    public class PlatformPlaylist
    {
        public static readonly PlatformPlaylist Empty = new PlatformPlaylist(Array.Empty<PlatformPlaylistItem>(), null, "");

        public PlatformPlaylist(IReadOnlyList<PlatformPlaylistItem> items, bool? synchronized, string? key)
        {
            // A null item list becomes an empty array, so Items is never null.
            Items = items ?? Array.Empty<PlatformPlaylistItem>();
            Synchronized = synchronized;
            Key = key;
        }

        public IReadOnlyList<PlatformPlaylistItem> Items { get; }

        public bool? Synchronized { get; }

        public string? Key { get; }

        /// <summary>
        /// A null or empty key marks a CRM playlist; Empty therefore counts as one.
        /// </summary>
        public bool IsCrmPlaylist() => string.IsNullOrEmpty(Key);

        public bool IsLanneNoPlaylist() => !IsCrmPlaylist();

        public static PlatformPlaylist Parse(string json)
        {
            var o = JObject.Parse(json);
            // A missing "message" field throws before anything is built.
            var message = Utilities.DeserializeJson<List<PlatformPlaylistItem>>(o["message"].ToString());
            var synchronized = o["synchronized"]?.ToObject<bool?>();
            var key = o["key"]?.ToString();
            return new PlatformPlaylist(message, synchronized, key);
        }
    }
}
