/*
 * Defines the protobuf records of a log chunk. A static holder builds the file descriptor from
 * embedded bytes and registers LogRecordType and four message types in a fixed order, and each
 * message class finds its descriptor by index into that list. HeaderRecord opens a chunk with a
 * date pivot and starting sequence number. MessageRecord and AnalyticReportRecord carry int fields
 * that the chunk readers turn into dates and texts. Each class supplies the parser, copy,
 * equality, size and read and write members the protobuf runtime calls, and zero fields are never
 * written but read back as zero.
 */
using System;
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace LogStorage {

  /// <summary>Holder for reflection information generated from LogProtobuf.proto</summary>
  public static class LogProtobufReflection {

    #region Descriptor
    /// <summary>File descriptor for LogProtobuf.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once, before the first use of any Descriptor property. A failure to parse the bytes
    /// therefore surfaces as a type initialization error on all of them.
    /// </summary>
    static LogProtobufReflection() {
      // The joined pieces are base64-decoded into the serialized file descriptor that
      // FromGeneratedCode parses.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChFMb2dQcm90b2J1Zi5wcm90bxIKTG9nU3RvcmFnZSI5CgxIZWFkZXJSZWNv",
            "cmQSEQoJRGF0ZVBpdm90GAEgASgDEhYKDlNlcXVlbmNlTnVtYmVyGAIgASgD",
            "Ik8KDU1lc3NhZ2VSZWNvcmQSDAoEQ29kZRgBIAEoBRIRCglEYXRlRGVsdGEY",
            "AiABKAUSDAoEVHlwZRgDIAEoBRIPCgdWYWx1ZUlkGAQgASgFImUKFEFuYWx5",
            "dGljUmVwb3J0UmVjb3JkEhYKDlN0YXJ0RGF0ZURlbHRhGAEgASgFEhAKCER1",
            "cmF0aW9uGAIgASgFEhIKCkNhbXBhaWduSWQYAyABKAUSDwoHTWVkaWFJZBgE",
            "IAEoBSIzChdTdHJpbmdEZWNsYXJhdGlvblJlY29yZBIKCgJJZBgBIAEoBRIM",
            "CgRUZXh0GAIgASgJKkcKDUxvZ1JlY29yZFR5cGUSCwoHTWVzc2FnZRAAEhIK",
            "DkFuYWx5dGljUmVwb3J0EAESFQoRU3RyaW5nRGVjbGFyYXRpb24QAmIGcHJv",
            "dG8z"));
      // No dependency descriptors are passed. The message entries run from HeaderRecord at index 0
      // to StringDeclarationRecord at index 3, which the Descriptor properties rely on. Each name
      // array lists properties in the same order as that message's fields, so reordering either
      // side breaks the pairing.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::LogStorage.LogRecordType), }, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::LogStorage.HeaderRecord), global::LogStorage.HeaderRecord.Parser, new[]{ "DatePivot", "SequenceNumber" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LogStorage.MessageRecord), global::LogStorage.MessageRecord.Parser, new[]{ "Code", "DateDelta", "Type", "ValueId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LogStorage.AnalyticReportRecord), global::LogStorage.AnalyticReportRecord.Parser, new[]{ "StartDateDelta", "Duration", "CampaignId", "MediaId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LogStorage.StringDeclarationRecord), global::LogStorage.StringDeclarationRecord.Parser, new[]{ "Id", "Text" }, null, null, null)
          }));
    }
    #endregion

  }
}
#region Messages
namespace LogStorage
{
	/// <summary>
	/// First delimited message of every chunk. LogChunkReader starts its running date at DatePivot
	/// and gives SequenceNumber to the first valid record.
	/// </summary>
	public sealed class HeaderRecord : pb::IMessage<HeaderRecord>
	{
		/// <summary>
		/// Holds fields whose tags this class does not handle, so that MergeFrom and WriteTo pass
		/// them through. Stays null until such a field is read.
		/// </summary>
		private pb::UnknownFieldSet _unknownFields;

		/// <summary>
		/// One parser is shared by all callers, and its factory gives each parse a fresh, empty
		/// HeaderRecord.
		/// </summary>
		private static readonly pb::MessageParser<HeaderRecord> _parser = new pb::MessageParser<HeaderRecord>(() => new HeaderRecord());

		/// <summary>
		/// Field numbers must match the tags in WriteTo and MergeFrom. A tag is the field number
		/// shifted left three bits plus wire type 0 for varints, so field 1 gives 8 and field 2
		/// gives 16.
		/// </summary>
		public const int DatePivotFieldNumber = 1;
		private long datePivot_;

		public const int SequenceNumberFieldNumber = 2;
		private long sequenceNumber_;

		/// <summary>
		/// DebuggerNonUserCode makes the debugger step over these members by default.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public long DatePivot
		{
			get { return datePivot_; }
			set { datePivot_ = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public long SequenceNumber
		{
			get { return sequenceNumber_; }
			set { sequenceNumber_ = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public static pb::MessageParser<HeaderRecord> Parser
		{
			get { return _parser; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public static pbr::MessageDescriptor Descriptor
		{
			// Index 0 holds only while HeaderRecord is the first message registered in the static
			// constructor.
			get { return global::LogStorage.LogProtobufReflection.Descriptor.MessageTypes[0]; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		pbr::MessageDescriptor pb::IMessage.Descriptor
		{
			get { return Descriptor; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public HeaderRecord()
		{
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public HeaderRecord(HeaderRecord other)
		  : this()
		{
			datePivot_ = other.datePivot_;
			sequenceNumber_ = other.sequenceNumber_;
			// Cloning the unknown-field set means changes to the copy do not reach the original.
			_unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public HeaderRecord Clone()
		{
			return new HeaderRecord(this);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override bool Equals(object other)
		{
			return Equals(other as HeaderRecord);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public bool Equals(HeaderRecord other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(other, this))
			{
				return true;
			}
			if (DatePivot != other.DatePivot) return false;
			if (SequenceNumber != other.SequenceNumber) return false;
			// Calls the static object.Equals, so two null sets compare equal.
			return Equals(_unknownFields, other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override int GetHashCode()
		{
			// Starts at 1 and XORs in only non-zero fields, matching Equals, where unset means
			// zero. For example, DatePivot 5 with SequenceNumber 0 gives 1 ^ 5 = 4.
			int hash = 1;
			if (DatePivot != 0L) hash ^= DatePivot.GetHashCode();
			if (SequenceNumber != 0L) hash ^= SequenceNumber.GetHashCode();
			if (_unknownFields != null)
			{
				hash ^= _unknownFields.GetHashCode();
			}
			return hash;
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override string ToString()
		{
			return pb::JsonFormatter.ToDiagnosticString(this);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void WriteTo(pb::CodedOutputStream output)
		{
			// Zero values are skipped, so a default header writes no field bytes.
			if (DatePivot != 0L)
			{
				output.WriteRawTag(8);
				// Written as a plain varint, so a negative pivot takes the full 10 bytes.
				output.WriteInt64(DatePivot);
			}
			if (SequenceNumber != 0L)
			{
				output.WriteRawTag(16);
				output.WriteInt64(SequenceNumber);
			}
			// Unknown fields are written after the known ones.
			if (_unknownFields != null)
			{
				_unknownFields.WriteTo(output);
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int CalculateSize()
		{
			int size = 0;
			if (DatePivot != 0L)
			{
				// One tag byte plus the varint length. For example, DatePivot 300 needs two varint
				// bytes, 3 bytes in all.
				size += 1 + pb::CodedOutputStream.ComputeInt64Size(DatePivot);
			}
			if (SequenceNumber != 0L)
			{
				size += 1 + pb::CodedOutputStream.ComputeInt64Size(SequenceNumber);
			}
			if (_unknownFields != null)
			{
				size += _unknownFields.CalculateSize();
			}
			return size;
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void MergeFrom(HeaderRecord other)
		{
			// Merging null changes nothing.
			if (other == null)
			{
				return;
			}
			// Only non-zero values overwrite, so a zero in other never clears a value already set
			// here.
			if (other.DatePivot != 0L)
			{
				DatePivot = other.DatePivot;
			}
			if (other.SequenceNumber != 0L)
			{
				SequenceNumber = other.SequenceNumber;
			}
			_unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void MergeFrom(pb::CodedInputStream input)
		{
			uint tag;
			// ReadTag returns 0 at the end of the input, or at the length limit that
			// ParseDelimitedFrom sets, which ends the loop.
			while ((tag = input.ReadTag()) != 0)
			{
				switch (tag)
				{
					// Any other tag is kept rather than rejected. This includes field 1 sent with
					// another wire type, such as tag 10.
					default:
						_unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
						break;
					case 8:
						// A repeated field 1 overwrites the earlier value, so the last one on the
						// wire wins.
						DatePivot = input.ReadInt64();
						break;
					case 16:
						SequenceNumber = input.ReadInt64();
						break;
				}
			}
		}
	}
}
namespace LogStorage
{
	/// <summary>
	/// Body of a plain log message. LogMessageChunkReader casts Code and Type to CoreCmdCode and
	/// CmdType, adds DateDelta to the running date, and looks ValueId up among the declared
	/// strings.
	/// </summary>
	public sealed class MessageRecord : pb::IMessage<MessageRecord>
	{
		private pb::UnknownFieldSet _unknownFields;

		private static readonly pb::MessageParser<MessageRecord> _parser = new pb::MessageParser<MessageRecord>(() => new MessageRecord());

		public const int CodeFieldNumber = 1;
		private int code_;

		public const int DateDeltaFieldNumber = 2;
		/// <summary>
		/// The delta is an int32 while the running date is a long, so each step between records
		/// must fit in an int.
		/// </summary>
		private int dateDelta_;

		public const int TypeFieldNumber = 3;
		private int type_;

		public const int ValueIdFieldNumber = 4;
		/// <summary>
		/// An id of 0 is not written but reads back as 0, so the reader still needs id 0 declared
		/// when a value uses it.
		/// </summary>
		private int valueId_;

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int Code
		{
			get { return code_; }
			set { code_ = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int DateDelta
		{
			get { return dateDelta_; }
			set { dateDelta_ = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int Type
		{
			get { return type_; }
			set { type_ = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int ValueId
		{
			get { return valueId_; }
			set { valueId_ = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public static pb::MessageParser<MessageRecord> Parser
		{
			get { return _parser; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public static pbr::MessageDescriptor Descriptor
		{
			// Index 1 matches its place as the second registered message.
			get { return global::LogStorage.LogProtobufReflection.Descriptor.MessageTypes[1]; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		pbr::MessageDescriptor pb::IMessage.Descriptor
		{
			get { return Descriptor; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public MessageRecord()
		{
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public MessageRecord(MessageRecord other)
		  : this()
		{
			code_ = other.code_;
			dateDelta_ = other.dateDelta_;
			type_ = other.type_;
			valueId_ = other.valueId_;
			_unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public MessageRecord Clone()
		{
			return new MessageRecord(this);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override bool Equals(object other)
		{
			return Equals(other as MessageRecord);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public bool Equals(MessageRecord other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(other, this))
			{
				return true;
			}
			// All four fields are compared before the unknown-field sets.
			if (Code != other.Code) return false;
			if (DateDelta != other.DateDelta) return false;
			if (Type != other.Type) return false;
			if (ValueId != other.ValueId) return false;
			return Equals(_unknownFields, other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override int GetHashCode()
		{
			int hash = 1;
			if (Code != 0) hash ^= Code.GetHashCode();
			if (DateDelta != 0) hash ^= DateDelta.GetHashCode();
			if (Type != 0) hash ^= Type.GetHashCode();
			if (ValueId != 0) hash ^= ValueId.GetHashCode();
			if (_unknownFields != null)
			{
				hash ^= _unknownFields.GetHashCode();
			}
			return hash;
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override string ToString()
		{
			return pb::JsonFormatter.ToDiagnosticString(this);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void WriteTo(pb::CodedOutputStream output)
		{
			if (Code != 0)
			{
				// Tags are the field number times 8: Code is 8, DateDelta 16, Type 24 and ValueId
				// 32, all varints.
				output.WriteRawTag(8);
				output.WriteInt32(Code);
			}
			if (DateDelta != 0)
			{
				output.WriteRawTag(16);
				// Int32 fields are not zigzag-encoded, so a negative delta is sign-extended to a
				// 10-byte varint.
				output.WriteInt32(DateDelta);
			}
			if (Type != 0)
			{
				output.WriteRawTag(24);
				output.WriteInt32(Type);
			}
			if (ValueId != 0)
			{
				output.WriteRawTag(32);
				output.WriteInt32(ValueId);
			}
			if (_unknownFields != null)
			{
				_unknownFields.WriteTo(output);
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int CalculateSize()
		{
			int size = 0;
			if (Code != 0)
			{
				// ComputeInt32Size returns 10 for any negative value, so a DateDelta of -1 counts
				// 11 bytes with its tag.
				size += 1 + pb::CodedOutputStream.ComputeInt32Size(Code);
			}
			if (DateDelta != 0)
			{
				size += 1 + pb::CodedOutputStream.ComputeInt32Size(DateDelta);
			}
			if (Type != 0)
			{
				size += 1 + pb::CodedOutputStream.ComputeInt32Size(Type);
			}
			if (ValueId != 0)
			{
				size += 1 + pb::CodedOutputStream.ComputeInt32Size(ValueId);
			}
			if (_unknownFields != null)
			{
				size += _unknownFields.CalculateSize();
			}
			return size;
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void MergeFrom(MessageRecord other)
		{
			if (other == null)
			{
				return;
			}
			// As in HeaderRecord, a zero in other leaves the current value in place.
			if (other.Code != 0)
			{
				Code = other.Code;
			}
			if (other.DateDelta != 0)
			{
				DateDelta = other.DateDelta;
			}
			if (other.Type != 0)
			{
				Type = other.Type;
			}
			if (other.ValueId != 0)
			{
				ValueId = other.ValueId;
			}
			_unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void MergeFrom(pb::CodedInputStream input)
		{
			uint tag;
			while ((tag = input.ReadTag()) != 0)
			{
				switch (tag)
				{
					// Unmatched tags are preserved and written back out by WriteTo.
					default:
						_unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
						break;
					case 8:
						Code = input.ReadInt32();
						break;
					case 16:
						DateDelta = input.ReadInt32();
						break;
					// Tag 24 is field 3, Type, as a varint.
					case 24:
						Type = input.ReadInt32();
						break;
					case 32:
						ValueId = input.ReadInt32();
						break;
				}
			}
		}
	}
}
namespace LogStorage
{
	/// <summary>
	/// Body of an analytic report. The reader adds StartDateDelta to the running date to get the
	/// start, adds Duration to that start to get the end, and resolves CampaignId and MediaId among
	/// the declared strings. Field numbers here run in a different order from MessageRecord, so
	/// tags 8 and 16 mean other fields.
	/// </summary>
	public sealed class AnalyticReportRecord : pb::IMessage<AnalyticReportRecord>
	{
		private pb::UnknownFieldSet _unknownFields;

		private static readonly pb::MessageParser<AnalyticReportRecord> _parser = new pb::MessageParser<AnalyticReportRecord>(() => new AnalyticReportRecord());

		public const int StartDateDeltaFieldNumber = 1;
		/// <summary>
		/// Both the start step and the duration are int32. AnalyticReportStorage narrows EndDate
		/// minus StartDate with an int cast before it sets Duration.
		/// </summary>
		private int startDateDelta_;

		public const int DurationFieldNumber = 2;
		private int duration_;

		public const int CampaignIdFieldNumber = 3;
		private int campaignId_;

		public const int MediaIdFieldNumber = 4;
		private int mediaId_;

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int StartDateDelta
		{
			get { return startDateDelta_; }
			set { startDateDelta_ = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int Duration
		{
			get { return duration_; }
			set { duration_ = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int CampaignId
		{
			get { return campaignId_; }
			set { campaignId_ = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int MediaId
		{
			get { return mediaId_; }
			set { mediaId_ = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public static pb::MessageParser<AnalyticReportRecord> Parser
		{
			get { return _parser; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public static pbr::MessageDescriptor Descriptor
		{
			// Index 2 matches its place in the registration list.
			get { return global::LogStorage.LogProtobufReflection.Descriptor.MessageTypes[2]; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		pbr::MessageDescriptor pb::IMessage.Descriptor
		{
			get { return Descriptor; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public AnalyticReportRecord()
		{
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public AnalyticReportRecord(AnalyticReportRecord other)
		  : this()
		{
			startDateDelta_ = other.startDateDelta_;
			duration_ = other.duration_;
			campaignId_ = other.campaignId_;
			mediaId_ = other.mediaId_;
			_unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public AnalyticReportRecord Clone()
		{
			return new AnalyticReportRecord(this);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override bool Equals(object other)
		{
			return Equals(other as AnalyticReportRecord);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public bool Equals(AnalyticReportRecord other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(other, this))
			{
				return true;
			}
			if (StartDateDelta != other.StartDateDelta) return false;
			if (Duration != other.Duration) return false;
			if (CampaignId != other.CampaignId) return false;
			if (MediaId != other.MediaId) return false;
			return Equals(_unknownFields, other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override int GetHashCode()
		{
			int hash = 1;
			// A default record hashes to 1, like a default record of the other types. Only Equals
			// tells the types apart, because its as-cast yields null for another type.
			if (StartDateDelta != 0) hash ^= StartDateDelta.GetHashCode();
			if (Duration != 0) hash ^= Duration.GetHashCode();
			if (CampaignId != 0) hash ^= CampaignId.GetHashCode();
			if (MediaId != 0) hash ^= MediaId.GetHashCode();
			if (_unknownFields != null)
			{
				hash ^= _unknownFields.GetHashCode();
			}
			return hash;
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override string ToString()
		{
			return pb::JsonFormatter.ToDiagnosticString(this);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void WriteTo(pb::CodedOutputStream output)
		{
			// With every field zero the body is empty, so WriteDelimitedTo writes only a zero
			// length byte after the type byte.
			if (StartDateDelta != 0)
			{
				output.WriteRawTag(8);
				output.WriteInt32(StartDateDelta);
			}
			if (Duration != 0)
			{
				output.WriteRawTag(16);
				output.WriteInt32(Duration);
			}
			if (CampaignId != 0)
			{
				output.WriteRawTag(24);
				output.WriteInt32(CampaignId);
			}
			if (MediaId != 0)
			{
				output.WriteRawTag(32);
				output.WriteInt32(MediaId);
			}
			if (_unknownFields != null)
			{
				_unknownFields.WriteTo(output);
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int CalculateSize()
		{
			int size = 0;
			if (StartDateDelta != 0)
			{
				size += 1 + pb::CodedOutputStream.ComputeInt32Size(StartDateDelta);
			}
			if (Duration != 0)
			{
				size += 1 + pb::CodedOutputStream.ComputeInt32Size(Duration);
			}
			if (CampaignId != 0)
			{
				size += 1 + pb::CodedOutputStream.ComputeInt32Size(CampaignId);
			}
			if (MediaId != 0)
			{
				size += 1 + pb::CodedOutputStream.ComputeInt32Size(MediaId);
			}
			if (_unknownFields != null)
			{
				size += _unknownFields.CalculateSize();
			}
			return size;
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void MergeFrom(AnalyticReportRecord other)
		{
			if (other == null)
			{
				return;
			}
			// Zero fields in other leave this record's values unchanged.
			if (other.StartDateDelta != 0)
			{
				StartDateDelta = other.StartDateDelta;
			}
			if (other.Duration != 0)
			{
				Duration = other.Duration;
			}
			if (other.CampaignId != 0)
			{
				CampaignId = other.CampaignId;
			}
			if (other.MediaId != 0)
			{
				MediaId = other.MediaId;
			}
			_unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void MergeFrom(pb::CodedInputStream input)
		{
			uint tag;
			// Parsing stops at the delimited length. The next type byte in the chunk stays unread
			// for the following ReadStringDeclarations call.
			while ((tag = input.ReadTag()) != 0)
			{
				switch (tag)
				{
					// Unknown tags are kept, so a field this class lacks survives being read and
					// written back.
					default:
						_unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
						break;
					case 8:
						StartDateDelta = input.ReadInt32();
						break;
					case 16:
						Duration = input.ReadInt32();
						break;
					case 24:
						CampaignId = input.ReadInt32();
						break;
					// Tag 32 is field 4, MediaId.
					case 32:
						MediaId = input.ReadInt32();
						break;
				}
			}
		}
	}
}
#endregion
