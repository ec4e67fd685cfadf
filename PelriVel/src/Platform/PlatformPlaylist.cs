using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using Equals;
using Newtonsoft.Json.Linq;

namespace PelriVel.Platform
{
    /// <summary>
    /// Equality covers Items, Synchronized and Key.
    /// </summary>
    [Equatable]
    public class PlatformPlaylist : IEquatable<PlatformPlaylist>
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

        public bool IsWallCloudPlaylist() => !IsCrmPlaylist();

        public static PlatformPlaylist Parse(string json)
        {
            var root = JObject.Parse(json);
            // A missing "message" field throws before anything is built.
            var message = Utilities.DeserializeJson<List<PlatformPlaylistItem>>(root["message"].ToString());
            var synchronized = root["synchronized"]?.ToObject<bool?>();
            var key = root["key"]?.ToString();
            return new PlatformPlaylist(message, synchronized, key);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(PlatformPlaylist left, PlatformPlaylist right)
        {
            if (left.Items == null
                    ? right.Items != null
                    : right.Items == null || !left.Items.SequenceEqual(right.Items)) return false;
            if (!Equals(left.Synchronized, right.Synchronized)) return false;
            if (!Equals(left.Key, right.Key)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(PlatformPlaylist other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualsInternal(this, other);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && EqualsInternal(this, (PlatformPlaylist)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                if (Items != null)
                {
                    foreach (var item in Items)
                    {
                        hash = (hash * 397) ^ (item?.GetHashCode() ?? 0);
                    }
                }
                hash = (hash * 397) ^ (Synchronized?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (Key?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
