/*
 * Serializable playlist of named items with validation and value equality. IsValid checks the
 * playlist Id, then each item in order, stopping at the first failure. Equals and GetHashCode both
 * use Name, Id and the ordered items, so reordering items makes two playlists unequal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using Newtonsoft.Json;

namespace PelriVel.SingleApp
{
    public class SingleAppPlaylist : IValidatable, IEquatable<SingleAppPlaylist>
    {
        [JsonProperty(Required = Required.Always)]
        public string Name { get; }

        [JsonProperty(Required = Required.Always)]
        public string Id { get; }

        [JsonProperty(Required = Required.Always)]
        public IReadOnlyList<SingleAppPlaylistItem> Items { get; }

        public SingleAppPlaylist(string name, string id, IEnumerable<SingleAppPlaylistItem> items)
        {
            Name = name;
            Id = id;
            // ToList enumerates the items once and stores a new list, so later changes to the
            // caller's sequence do not leak in; a null items argument throws here.
            Items = items.ToList();
        }

        /// <summary>
        /// Reports at most one error source, and errors is null when valid; e.g. Id "p1" with items
        /// repeating 2 and 0 returns false with the second item's repeats error. Name is not
        /// checked.
        /// </summary>
        public bool IsValid(out List<ValidationResult> errors)
        {
            if (string.IsNullOrEmpty(Id))
            {
                errors = new List<ValidationResult> { new ValidationResult("Id can't be null or empty") };
                return false;
            }

            foreach (var item in Items)
            {
                // The item's IsValid has already written errors, so its list is passed straight
                // back as the playlist's result.
                if (!item.IsValid(out errors))
                {
                    return false;
                }
            }

            errors = null;
            return true;
        }

        private static bool EqualsInternal(SingleAppPlaylist left, SingleAppPlaylist right)
        {
            if (!string.Equals(left.Name, right.Name))
                return false;
            if (!string.Equals(left.Id, right.Id))
                return false;

            if (left.Items == null || right.Items == null)
                return left.Items == null && right.Items == null;

            return left.Items.SequenceEqual(right.Items);
        }

        public virtual bool Equals(SingleAppPlaylist other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return EqualsInternal(this, other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            // The GetType check keeps a subclass instance from equaling a base SingleAppPlaylist
            // through Equals(object).
            return GetType() == obj.GetType() && EqualsInternal(this, (SingleAppPlaylist)obj);
        }

        public override int GetHashCode()
        {
            var hash = Name?.GetHashCode() ?? 0;
            hash = (hash * 397) ^ (Id?.GetHashCode() ?? 0);
            if (Items != null)
            {
                foreach (var item in Items)
                {
                    // Items fold in order, so swapping two items usually changes the hash,
                    // matching the order-sensitive Equals.
                    hash = (hash * 397) ^ (item?.GetHashCode() ?? 0);
                }
            }

            return hash;
        }
    }
}
