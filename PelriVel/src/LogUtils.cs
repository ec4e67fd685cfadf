/*
 * Packs any object into a gzip-compressed JSON stream and unpacks such streams back into typed
 * objects. Serialization uses shared settings: camelCase names, ISO dates in UTC, and null
 * properties left out. A helper also turns indexed core messages into platform log records,
 * skipping messages whose code is Unknown.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using PelriVel.Platform;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
// ReSharper disable InconsistentNaming

namespace PelriVel {
	public static class LogUtils {
		/// <summary>
		/// The caller owns and must dispose the returned stream.
		/// </summary>
		public static Stream CreateGZipArchive(object originalObject) {
            string originalJson = JsonConvert.SerializeObject(originalObject, _jsonSettings);
            var memoryStream    = new MemoryStream();

            // leaveOpen is true so disposing the gzip stream writes its final compressed block and
            // footer without closing memoryStream; the data is complete only after this block
            // ends.
            using (var gzStream = new GZipStream(memoryStream, CompressionLevel.Optimal, true)) {
                byte[] jsonBuffer = Encoding.UTF8.GetBytes(originalJson);
                gzStream.Write(jsonBuffer, 0, jsonBuffer.Length);
            }

            // Rewinds so the caller reads the archive from its first byte.
            memoryStream.Position = 0;

            return memoryStream;
        }

        /// <summary>
        /// Reads from the stream's current position; the GZipStream is created without leaveOpen,
        /// so disposing it also disposes the caller's stream.
        /// </summary>
        public static T ParseObjectFromGZipArchive<T>(Stream stream) {

            using (var gzStream = new GZipStream(stream, CompressionMode.Decompress)) {

                using (var memoryStream = new MemoryStream()) {
                    gzStream.CopyTo(memoryStream);
                    
                    string json = Encoding.UTF8.GetString(memoryStream.ToArray());
                    // Uses JsonConvert's default settings, not _jsonSettings.
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }

        }

        public static List<PlatformLogRecord> ConvertToPlatformLogs(IEnumerable<IndexedCoreMessage> messages) {
            // Keeps the input order; each remaining message is mapped by
            // PlatformLogRecord.FromCoreMessage.
            return messages.Where(m => m.Message.Code != CoreCmdCode.Unknown).Select(PlatformLogRecord.FromCoreMessage).ToList();
        }

        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings() {
            ContractResolver     = new DefaultContractResolver {NamingStrategy = new CamelCaseNamingStrategy()},
            DateFormatHandling   = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            NullValueHandling    = NullValueHandling.Ignore
        };
	}
}
