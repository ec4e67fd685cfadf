/*
 * Describes a media file: name, id, hash, codec, size in kilobytes, signed flag, length and extra
 * info. The short constructor fills only name, id and size and leaves the other fields empty. The
 * JSON constructor sets everything. With copies the instance, replacing only the fields given.
 * Equality and the hash code cover all eight fields.
 */
using System;
using Newtonsoft.Json;

namespace PelriVel {
	public class MediaInfo : IEquatable<MediaInfo> {
		public string Name       { get; }
		public string Id         { get; }
		public string Hash       { get; }
		public string Codec      { get; }
		public int    SizeKb     { get; }
		public bool   Signed     { get; }
		public TimeSpan Length     { get; }
		public string AdditionalInfo { get; }

		/// <summary>
		/// Leaves Length at TimeSpan.Zero and Signed at false; a null id becomes an empty string.
		/// </summary>
		public MediaInfo(string name, string id="", int sizeKb=0) {
			Name   = name;
			SizeKb = sizeKb;
			Id     = id ?? "";
			Hash   = "";
			Codec      = "";
			AdditionalInfo = "";
		}

		[JsonConstructor]
		public MediaInfo(string name, string id, TimeSpan length, int sizeKb, string hash, bool signed, string codec,
			string additionalInfo) {
			Name   = name;
			Id     = id;
			Length = length;
			SizeKb = sizeKb;
			// Null strings for hash, codec and extra info become empty strings, but name and id
			// are stored as given and may be null.
			Hash   = hash ?? "";
			Signed = signed;
			Codec      = codec      ?? "";
			AdditionalInfo = additionalInfo ?? "";
		}

		/// <summary>
		/// Every parameter defaults to null, meaning keep the current value, so With cannot clear a
		/// field to null; for example With(newSizeKb: 512) changes only the size.
		/// </summary>
		public MediaInfo With(string newName = null, string newId     = null,
			TimeSpan? newLength                = null, int? newSizeKb = null, string newHash = null,
			bool? newSigned                    = null, string newCodec = null, string newAdditionalInfo = null) {
			return new MediaInfo(newName    ?? Name, newId ?? Id,
				newLength                   ?? Length, newSizeKb ?? SizeKb,
				newHash                     ?? Hash, newSigned ?? Signed,
								newCodec         ?? Codec, newAdditionalInfo ?? AdditionalInfo);
		}

		private static bool AreEqual(MediaInfo left, MediaInfo right) {
			return object.Equals(left.Name, right.Name)
			       && object.Equals(left.Id, right.Id)
			       && object.Equals(left.Hash, right.Hash)
			       && object.Equals(left.Codec, right.Codec)
			       && left.SizeKb == right.SizeKb
			       && left.Signed == right.Signed
			       && left.Length.Equals(right.Length)
			       && object.Equals(left.AdditionalInfo, right.AdditionalInfo);
		}

		public virtual bool Equals(MediaInfo other) {
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return AreEqual(this, other);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return GetType() == obj.GetType() && AreEqual(this, (MediaInfo) obj);
		}

		public override int GetHashCode() {
			unchecked {
				int hash = Name?.GetHashCode() ?? 0;
				hash = (hash * 397) ^ (Id?.GetHashCode() ?? 0);
				hash = (hash * 397) ^ (Hash?.GetHashCode() ?? 0);
				hash = (hash * 397) ^ (Codec?.GetHashCode() ?? 0);
				// SizeKb is mixed in directly as its own hash.
				hash = (hash * 397) ^ SizeKb;
				hash = (hash * 397) ^ Signed.GetHashCode();
				hash = (hash * 397) ^ Length.GetHashCode();
				hash = (hash * 397) ^ (AdditionalInfo?.GetHashCode() ?? 0);
				return hash;
			}
		}
	}
}
