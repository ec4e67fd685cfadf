/*
 * Holds an image as an id plus raw bytes and converts it to and from a length-prefixed binary
 * form. Each record is a 4-byte id byte length, a 4-byte data length, the UTF-8 id, then the data.
 * The lengths use BitConverter's native byte order. ToStream writes records back to back with no
 * count, and FromStream reads one record per call, returning null at the end or on bad lengths.
 * Callers therefore loop until null. Parse reads a single record from a byte array and throws
 * instead. Equality compares the id and the full byte content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace PelriVel {
	public class MediaImage : IIdentifiable, IEquatable<MediaImage> {
		/// <summary>
		/// 10 * 1024 * 1024 = 10,485,760; applies to the id's character count and to the data's
		/// byte count.
		/// </summary>
		public const int MaxDataSize = 1024 * 1024 * 10;
		/// <summary>
		/// Required.Always makes JSON deserialization fail when the property is missing; the
		/// parameterless constructor exists for that deserializer.
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public string Id { get; private set; }
		[JsonProperty(Required = Required.Always)]
		public byte[] Data { get; private set; }

		public MediaImage(){}

		public MediaImage(string id, byte[] data) {
			Id = id ?? throw new ArgumentNullException(nameof(id));
			Data = data ?? throw new ArgumentNullException(nameof(data));
			if (Id.Length > MaxDataSize || Data.Length > MaxDataSize) {
				throw new ArgumentException("data or id size is too large");
			}
		}

		public byte[] Serialize() {
			var idbuffer = Encoding.UTF8.GetBytes(Id);
			// Example: Id "ab" and 3 data bytes give 2 + 3 + 8 = 13 bytes, with the id at offsets
			// 8-9 and the data at 10-12.
			var dataBufferSize = Data.Length + idbuffer.Length + 4 + 4;
			var dataBuffer = new byte[dataBufferSize];
			BitConverter.GetBytes(idbuffer.Length).CopyTo(dataBuffer, 0);
			BitConverter.GetBytes(Data.Length).CopyTo(dataBuffer, 4);
			idbuffer.CopyTo(dataBuffer, 8);
			Data.CopyTo(dataBuffer, idbuffer.Length + 8);
			return dataBuffer;
		}

		public static MediaImage Parse(byte[] buffer) {
			var idLength = BitConverter.ToInt32(buffer, 0);
			var dataLength = BitConverter.ToInt32(buffer, 4);
			// Rejects negative lengths and lengths that would run past the buffer; bytes after the
			// record are ignored.
			if (idLength < 0 || dataLength < 0 || idLength > buffer.Length - 8 || dataLength > buffer.Length - 8 - idLength) {
				throw new ArgumentException("buffer is malformed", nameof(buffer));
			}

			var id = Encoding.UTF8.GetString(buffer, 8, idLength);
			var data = new byte[dataLength];
			Array.Copy(buffer, idLength + 8, data, 0, dataLength);

			// The constructor re-checks the size limits, so an oversized record throws here.
			return new MediaImage(id, data);
		}
		
		public static MemoryStream ToStream(IEnumerable<MediaImage> previews) {
			if (previews == null) {
				throw new ArgumentNullException(nameof(previews));
			}
			var memoryStream = new MemoryStream();

			foreach (var preview in previews) {
				var serialized = preview.Serialize();
				memoryStream.Write(serialized, 0, serialized.Length);
			}
			memoryStream.Position = 0;
			return memoryStream;
		}

		public static MediaImage FromStream(Stream stream) {
			if (stream == null) {
				throw new ArgumentNullException(nameof(stream));
			}
			var buffer = new byte[4];
			var readed = stream.Read(buffer, 0, 4);
			if (readed != 4) {
				return null;
			}
			var idLength = BitConverter.ToInt32(buffer, 0);
			readed = stream.Read(buffer, 0, 4);
			if (readed != 4) {
				return null;
			}
			var dataLength = BitConverter.ToInt32(buffer, 0);
			// The id limit is in UTF-8 bytes, so it uses GetMaxByteCount because one character can
			// take several bytes.
			if (idLength < 0 || idLength > Encoding.UTF8.GetMaxByteCount(MaxDataSize)
			    || dataLength < 0 || dataLength > MaxDataSize) {
				return null;
			}

			var idBuffer = new byte[idLength];
			readed = stream.Read(idBuffer, 0, idLength);
			if (readed != idLength) {
				return null;
			}
			var id = Encoding.UTF8.GetString(idBuffer);

			var data = new byte[dataLength];
			readed = stream.Read(data, 0, dataLength);
			if (readed != dataLength) {
				return null;
			}
			return new MediaImage(id, data);
		}

		private static bool DataEquals(byte[] left, byte[] right) {
			if (ReferenceEquals(left, right)) return true;
			if (left == null || right == null) return false;
			return left.SequenceEqual(right);
		}

		private static bool AreEqual(MediaImage left, MediaImage right) {
			return object.Equals(left.Id, right.Id) && DataEquals(left.Data, right.Data);
		}

		public virtual bool Equals(MediaImage other) {
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return AreEqual(this, other);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return GetType() == obj.GetType() && AreEqual(this, (MediaImage) obj);
		}

		/// <summary>
		/// Folds in every byte, so hashing costs time proportional to the data size, up to
		/// MaxDataSize steps.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				int hash = Id?.GetHashCode() ?? 0;
				if (Data != null) {
					foreach (var item in Data) {
						hash = (hash * 397) ^ item.GetHashCode();
					}
				}
				return hash;
			}
		}
	}
}
