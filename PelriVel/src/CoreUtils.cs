/*
 * Converts between core wire values and .NET types: command codes to their text, reply strings to
 * CoreCmdResult, and DateTimeOffset to and from Unix seconds. Command texts are read once, by
 * reflection, from the Description attribute of each CoreCmdCode member into a static dictionary
 * shared by GetCmdText and CmdCodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace PelriVel
{
    public static class CoreUtils
    {
        public const string UnknownCommandText = "UNKNOWN_COMMAND";

        public static IReadOnlyDictionary<CoreCmdCode, string> CmdCodes => _cmdTexts;

        /// <summary>
        /// First() throws if a member has no DescriptionAttribute, and Add throws if two enum names
        /// share a value. Both happen during static initialisation, so they surface as a
        /// TypeInitializationException on first use of CoreUtils.
        /// </summary>
        private static Dictionary<CoreCmdCode, string> GetCmdTexts()
        {
            var codes = Enum.GetValues(typeof(CoreCmdCode));
            var texts = new Dictionary<CoreCmdCode, string>();

            var type = typeof(CoreCmdCode);
            foreach (CoreCmdCode code in codes)
            {
                var description = type.GetField(code.ToString())
                    .GetCustomAttributes(false)
                    .OfType<DescriptionAttribute>()
                    .First()
                    .Description;
                texts.Add(code, description);
            }

            return texts;
        }

        public static CoreCmdResult ParseCmdResult(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("Can't parse core cmd result from empty string", nameof(text));
            }

            // After trimming, matching is exact and case-sensitive: " OK" gives Ok, but "ok"
            // throws.
            switch (text.Trim())
            {
                case "OK":
                    return CoreCmdResult.Ok;
                case "ERROR":
                    return CoreCmdResult.Error;
                case "ERROR MODE":
                    return CoreCmdResult.ErrorMode;
                case "BUSY":
                    return CoreCmdResult.Busy;
                default:
                    throw new ArgumentException("Unknown CoreCmdResult value: " + text);
            }
        }

        public static string GetCmdText(this CoreCmdCode code)
        {
            if (_cmdTexts.TryGetValue(code, out var text))
            {
                return text;
            }

            return UnknownCommandText;
        }

        /// <summary>
        /// Sub-second parts are dropped, and GetTimeFromTimestamp returns a value with a zero
        /// offset.
        /// </summary>
        public static long GetCoreTimestamp(DateTimeOffset time) => time.ToUnixTimeSeconds();

        public static long GetCurrentTimestamp() => GetCoreTimestamp(Utilities.UtcTime);

        public static DateTimeOffset GetTimeFromTimestamp(long timestamp) => DateTimeOffset.FromUnixTimeSeconds(timestamp);

        private static readonly Dictionary<CoreCmdCode, string> _cmdTexts = GetCmdTexts();
    }
}
