/*
 * Protocol Buffers message that pairs an integer id with a text. The log chunks use it to declare
 * a string once so that later records can refer to it by id. It follows the generated-message
 * pattern: field 1 is id and field 2 is text, and default values (0 and empty) are left off the
 * wire. Fields it does not recognize are kept in an unknown-field set, so they survive parsing,
 * merging, cloning and re-serialization.
 */
using Google.Protobuf;
using Google.Protobuf.Reflection;
using System.Diagnostics;

namespace LogStorage
{
    public sealed class StringDeclarationRecord : IMessage<StringDeclarationRecord>
    {
        private static readonly MessageParser<StringDeclarationRecord> _parser = new MessageParser<StringDeclarationRecord>(() => new StringDeclarationRecord());
        /// <summary>
        /// Null until parsing or merging meets an unrecognized field.
        /// </summary>
        UnknownFieldSet _unknownFields;

        [DebuggerNonUserCode]
        public static MessageParser<StringDeclarationRecord> Parser { get { return _parser; } }

        [DebuggerNonUserCode]
        public static MessageDescriptor Descriptor
        {
            get { return LogProtobufReflection.Descriptor.MessageTypes[3]; }
        }

        [DebuggerNonUserCode]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        public StringDeclarationRecord()
        {
        }

        [DebuggerNonUserCode]
        public StringDeclarationRecord(StringDeclarationRecord other) : this()
        {
            id_ = other.id_;
            text_ = other.text_;
            // The copy also clones the unknown fields.
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        public StringDeclarationRecord Clone()
        {
            return new StringDeclarationRecord(this);
        }

        /// <summary>Field number for the "id" field.</summary>
        public const int IdFieldNumber = 1;
        private int id_;

        [DebuggerNonUserCode]
        public int Id
        {
            get { return id_; }
            set
            {
                id_ = value;
            }
        }

        /// <summary>Field number for the "text" field.</summary>
        public const int TextFieldNumber = 2;
        private string text_ = "";

        [DebuggerNonUserCode]
        public string Text
        {
            get { return text_; }
            set
            {
                // Null throws ArgumentNullException; the empty string is the unset default.
                text_ = ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        [DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as StringDeclarationRecord);
        }

        [DebuggerNonUserCode]
        public bool Equals(StringDeclarationRecord other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (Id != other.Id) return false;
            if (Text != other.Text) return false;
            // Equality also compares the unknown fields.
            return Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            // Default values contribute nothing, so a default instance hashes to 1.
            int hash = 1;
            if (Id != 0) hash ^= Id.GetHashCode();
            if (Text.Length != 0) hash ^= Text.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [DebuggerNonUserCode]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        public void WriteTo(CodedOutputStream output)
        {
            if (Id != 0)
            {
                // Tag 8 is field 1 with the varint wire type (1 << 3 | 0), and tag 18 is field 2,
                // length-delimited (2 << 3 | 2). A zero id is omitted, so the first declared
                // string, id 0, writes only its text.
                output.WriteRawTag(8);
                output.WriteInt32(Id);
            }
            if (Text.Length != 0)
            {
                output.WriteRawTag(18);
                output.WriteString(Text);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(output);
            }
        }

        [DebuggerNonUserCode]
        public int CalculateSize()
        {
            int size = 0;
            if (Id != 0)
            {
                // One byte for the tag plus the value's size. For example, Id 5 takes 1 + 1 = 2
                // bytes.
                size += 1 + CodedOutputStream.ComputeInt32Size(Id);
            }
            if (Text.Length != 0)
            {
                size += 1 + CodedOutputStream.ComputeStringSize(Text);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [DebuggerNonUserCode]
        public void MergeFrom(StringDeclarationRecord other)
        {
            if (other == null)
            {
                return;
            }
            // Only non-default values overwrite, so merging a record with id 0 keeps the current
            // id.
            if (other.Id != 0)
            {
                Id = other.Id;
            }
            if (other.Text.Length != 0)
            {
                Text = other.Text;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public void MergeFrom(CodedInputStream input)
        {
            uint tag;
            // ReadTag returns 0 at the end of input. A field that appears twice keeps its last
            // value.
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    default:
                        // Unrecognized tags are kept rather than dropped.
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                        break;
                    case 8:
                    {
                        Id = input.ReadInt32();
                        break;
                    }
                    case 18:
                    {
                        Text = input.ReadString();
                        break;
                    }
                }
            }
        }

    }
}
