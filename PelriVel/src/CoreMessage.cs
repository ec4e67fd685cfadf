using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

using Equals.Fody;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel
{
    [AddEquals]
    public class CoreMessage : ICoreMessage, IEquatable<CoreMessage>
    {
        [JsonConverter(typeof(StringEnumConverter)), JsonProperty("type")]
        public CmdType Type { get; }

        [JsonProperty("code")]
        public CoreCmdCode Code { get; }

        [JsonProperty("text")]
        public string Text { get; }

        [JsonProperty("date")]
        public long Date { get; }

        [JsonProperty("value")]
        public string Value { get; }

        public CoreMessage(CmdType type, CoreCmdCode code, string text, long date, string value)
        {
            Type = type;
            Code = code;
            Text = text;
            Date = date;
            Value = value;
        }

        /// <summary>
        /// Text comes from the code's Description attribute, and date becomes Unix seconds.
        /// </summary>
        public static CoreMessage Create(CmdType type, CoreCmdCode code, DateTimeOffset date, string value)
            => new CoreMessage(type, code, CoreUtils.GetCmdText(code), CoreUtils.GetCoreTimestamp(date), value);

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(CoreMessage left, CoreMessage right)
        {
            if (left.Type != right.Type) return false;
            if (left.Code != right.Code) return false;
            if (!Equals(left.Text, right.Text)) return false;
            if (!Equals(left.Date, right.Date)) return false;
            if (!Equals(left.Value, right.Value)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(CoreMessage other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (CoreMessage)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ this.Type.GetHashCode();
                hash = (hash * 397) ^ this.Code.GetHashCode();
                hash = (hash * 397) ^ (Text?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ this.Date.GetHashCode();
                hash = (hash * 397) ^ (Value?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
