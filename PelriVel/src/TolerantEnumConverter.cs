using System;
using Newtonsoft.Json;
using System.Linq;

namespace PelriVel
{
    /// <summary>
    /// This converter tolerates undefined values during deserialization - replacing any undefined value with Unknown or the first member<br/>
    ///
    /// If undefined value is encountered, but Unknown member is absent - the first member will be used<br/>
    /// If undefined value is encountered and Unknown member is defined - Unknown member will be used<br/>
    ///
    /// Nullable enum types are also supported, undefined values become null<br/>
    ///
    /// Keep in mind: this converter performs case insensitive deserialization<br/>
    ///
    /// Unknown value should have a name 'Unknown'
    /// </summary>
    public class TolerantEnumConverter : JsonConverter
    {
        /// <summary>
        /// Accepts both an enum type and its nullable form, so one registration covers properties
        /// of either kind.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            if (objectType == null)
                throw new ArgumentNullException(nameof(objectType));
            var tEnum = IsNullableType(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType;
            return tEnum.IsEnum;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            if (objectType == null)
                throw new ArgumentNullException(nameof(objectType));

            var isNullable = IsNullableType(objectType);
            var tEnum = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;

            // Names are compared case-insensitively below, so "red" and "RED" both match a member
            // named Red.
            var names = Enum.GetNames(tEnum);

            if (reader.TokenType == JsonToken.String)
            {
                var enumText = reader.Value?.ToString();

                if (!string.IsNullOrEmpty(enumText))
                {
                    var match = Array.Find(names, n => string.Equals(n, enumText, StringComparison.OrdinalIgnoreCase));
                    if (match != null)
                        return Enum.Parse(tEnum, match);
                }
            }
            else if (reader.TokenType == JsonToken.Integer)
            {
                // Integer tokens are matched against defined values only; 7 for an enum defined as
                // 0..3 falls through to the fallback.
                var numValue = Convert.ToInt64(reader.Value);

                // Values are widened to long so that byte, short, int and long enums compare alike.
                var values = Enum.GetValues(tEnum).Cast<object>().Select(v => Convert.ToInt64(v)).ToArray();

                if (values.Contains(numValue))
                {
                    return Enum.Parse(tEnum, numValue.ToString());
                }
            }

            // Anything unmatched, including null and non-string, non-integer tokens, lands here: a
            // nullable target yields null, otherwise "Unknown" or the first declared name.
            if (!isNullable)
            {
                var unknown = Array.Find(names, n => string.Equals(n, "Unknown", StringComparison.OrdinalIgnoreCase)) ??
                              names[0];

                return Enum.Parse(tEnum, unknown);
            }

            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // Writes the member name rather than the number, so output round-trips through the
            // name matching in ReadJson.
            writer.WriteValue(value?.ToString());
        }

        private bool IsNullableType(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }
}
