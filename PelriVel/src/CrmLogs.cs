/*
 * Defines immutable value types for log handling: CRM log records stamped at creation, core
 * messages paired with an index, and a read-only archive wrapper around a list of records. The two
 * record types use value equality over all their fields, and their hash codes mix the same fields.
 * Because of this, equal instances can be used as dictionary keys or deduplicated in sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using PelriVel.Platform;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
// ReSharper disable InconsistentNaming

namespace PelriVel {
    public class CrmLogRecord : IEquatable<CrmLogRecord> {
        public CrmLogType LogType { get; }
        public long       Date    { get; }
        public string     Message { get; }

        public CrmLogRecord(string message, CrmLogType logType, long date) {
            LogType = logType;
            Date    = date;
            Message = message;
        }

        /// <summary>
        /// Stamps the record with the timestamp CoreUtils.GetCoreTimestamp returns for
        /// Utilities.UtcTime, so two records created with the same message and type compare equal
        /// only if those timestamps match.
        /// </summary>
        public static CrmLogRecord Create(string message, CrmLogType logType) {
            long date = CoreUtils.GetCoreTimestamp(Utilities.UtcTime);
            return new CrmLogRecord(message, logType, date);
        }

        private static bool AreEqual(CrmLogRecord left, CrmLogRecord right) {
            return left.LogType == right.LogType
                   && left.Date == right.Date
                   && object.Equals(left.Message, right.Message);
        }

        /// <summary>
        /// Does no runtime type check, unlike Equals(object), which also requires both objects to
        /// have exactly the same runtime type.
        /// </summary>
        public virtual bool Equals(CrmLogRecord other) {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return AreEqual(this, other);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return GetType() == obj.GetType() && AreEqual(this, (CrmLogRecord) obj);
        }

        /// <summary>
        /// Mixes exactly the fields AreEqual compares; multiplying by 397 and XOR-ing means the
        /// order of fields affects the result, and unchecked lets overflow wrap silently.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                int hash = LogType.GetHashCode();
                hash = (hash * 397) ^ Date.GetHashCode();
                hash = (hash * 397) ^ (Message?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }

    public class IndexedCoreMessage : IEquatable<IndexedCoreMessage> {
        public CoreMessage Message { get; }
        public long        Index   { get; }

        public IndexedCoreMessage(CoreMessage message, long index) {
            Message = message;
            Index   = index;
        }

        /// <summary>
        /// Both the message (by its own Equals) and the index must match, so the same message at
        /// two indices gives two distinct values.
        /// </summary>
        private static bool AreEqual(IndexedCoreMessage left, IndexedCoreMessage right) {
            return object.Equals(left.Message, right.Message) && left.Index == right.Index;
        }

        public virtual bool Equals(IndexedCoreMessage other) {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return AreEqual(this, other);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return GetType() == obj.GetType() && AreEqual(this, (IndexedCoreMessage) obj);
        }

        public override int GetHashCode() {
            unchecked {
                int hash = Message?.GetHashCode() ?? 0;
                hash = (hash * 397) ^ Index.GetHashCode();
                return hash;
            }
        }
    }

	public class LogArchive<T> {
		public IReadOnlyList<T> Records { get; }
		/// <summary>
		/// One shared empty instance exists per T; it is backed by a new, empty List&lt;T&gt;.
		/// </summary>
		public static readonly LogArchive<T> Empty = new LogArchive<T>(new List<T>());

		public LogArchive(IReadOnlyList<T> records) {
			Records = records;
		}
	}
}
