/*
 * One playlist entry: a media Id, a display Name and a repeat count, with validation of the count
 * and value equality over all three fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;

namespace PelriVel.SingleApp
{
    public class SingleAppPlaylistItem : IValidatable, IEquatable<SingleAppPlaylistItem>
    {
        [JsonProperty(Required = Required.Always)]
        public string Id { get; }

        [JsonProperty(Required = Required.Always)]
        public string Name { get; }

        [JsonProperty(Required = Required.Always)]
        public int Repeats { get; }

        /// <summary>
        /// Parameters come name first and then id, the reverse of the property order, so positional
        /// callers must keep that order.
        /// </summary>
        public SingleAppPlaylistItem(string name, string id, int repeats)
        {
            Name = name;
            Id = id;
            Repeats = repeats;
        }

        /// <summary>
        /// Valid only when Repeats is at least 1: 0 or -3 fail with a single error, while 1 passes
        /// with errors set to null; Id and Name are not checked.
        /// </summary>
        public bool IsValid(out List<ValidationResult> errors)
        {
            if (Repeats <= 0)
            {
                errors = new List<ValidationResult> { new ValidationResult("Repeats count can't be less or equal zero") };
                return false;
            }

            errors = null;
            return true;
        }

        private static bool EqualsInternal(SingleAppPlaylistItem left, SingleAppPlaylistItem right)
        {
            // Ordinal string comparisons that treat two nulls as equal.
            return string.Equals(left.Id, right.Id)
                   && string.Equals(left.Name, right.Name)
                   && left.Repeats == right.Repeats;
        }

        public virtual bool Equals(SingleAppPlaylistItem other)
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

            // The GetType check keeps a subclass instance from equaling a base item through
            // Equals(object).
            return GetType() == obj.GetType() && EqualsInternal(this, (SingleAppPlaylistItem)obj);
        }

        public override int GetHashCode()
        {
            var hash = Id?.GetHashCode() ?? 0;
            hash = (hash * 397) ^ (Name?.GetHashCode() ?? 0);
            // Repeats is XORed in directly; with Id and Name both null the hash stays 0, so
            // Repeats 3 gives 0*397 ^ 3 = 3.
            hash = (hash * 397) ^ Repeats;
            return hash;
        }
    }
}
