using System;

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
    }
}
