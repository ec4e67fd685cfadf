using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;

using Equals.Fody;

namespace PelriVel
{
    [AddEquals]
    public class CoreMediaInfo : IEquatable<CoreMediaInfo>
    {
        private const string MissingValue = "-";

        public string CoreName { get; }

        public TimeSpan Length { get; }

        public int SizeKb { get; }

        public string Hash { get; }

        public bool Signed { get; }

        public string Codec { get; }

        public CoreMediaInfo(string filename, TimeSpan length, int sizeKb, string hash, bool signed, string codec)
        {
            CoreName = filename;
            Length = length;
            SizeKb = sizeKb;
            Hash = hash;
            Signed = signed;
            Codec = codec;
        }

        /// <summary>
        ///     Формат строки: {filename};{secondsTime};{fileSize};{fileHash};{bool};{codec}
        /// </summary>
        public static CoreMediaInfo Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("Can't parse media info from empty string", nameof(text));
            }

            var parts = text.Trim().Split(';');
            return Parse(parts);
        }

        /// <summary>
        ///     В некоторых случаях Core не возвращает значения некоторых полей: неизвестно время, размер файла, хэш файла.
        ///     В этом случае метод вернет <code>null</code>.
        /// </summary>
        public static CoreMediaInfo ParseFullValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("Can't parse media info from empty string", nameof(text));
            }

            var parts = text.Trim().Split(';');
            // Any field equal to "-", including filename or codec, makes the whole line rejected.
            if (parts.Contains(MissingValue))
            {
                return null;
            }

            return Parse(parts);
        }

        private static CoreMediaInfo Parse(string[] parts)
        {
            // Fewer than six parts throws IndexOutOfRangeException; extra parts are ignored.
            var filename = parts[0];
            // A "-" length becomes zero; other values must be whole seconds or int.Parse throws.
            var length = parts[1] != MissingValue ? TimeSpan.FromSeconds(int.Parse(parts[1])) : TimeSpan.Zero;
            // Bytes become whole kilobytes by integer division, so 2047 gives 1 and 1023 gives 0.
            var sizeKb = parts[2] != MissingValue ? int.Parse(parts[2]) / 1024 : 0;
            var hash = parts[3];
            // bool.Parse accepts only "True" or "False" in any case; anything else except "-"
            // throws.
            var signed = parts[4] != MissingValue ? bool.Parse(parts[4]) : false;
            var codec = parts[5];

            return new CoreMediaInfo(filename, length, sizeKb, hash, signed, codec);
        }

        /// <summary>
        /// Output omits the hash and writes size as SizeKb * 1024, so it does not round-trip
        /// through Parse.
        /// </summary>
        public override string ToString() => $"{CoreName};{((int) Length.TotalSeconds)};{SizeKb * 1024};{Signed};{Codec}";

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(CoreMediaInfo left, CoreMediaInfo right)
        {
            if (!Equals(left.CoreName, right.CoreName)) return false;
            if (!Equals(left.Length, right.Length)) return false;
            if (!Equals(left.SizeKb, right.SizeKb)) return false;
            if (!Equals(left.Hash, right.Hash)) return false;
            if (!Equals(left.Signed, right.Signed)) return false;
            if (!Equals(left.Codec, right.Codec)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(CoreMediaInfo other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (CoreMediaInfo)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ (CoreName?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ this.Length.GetHashCode();
                hash = (hash * 397) ^ this.SizeKb.GetHashCode();
                hash = (hash * 397) ^ (Hash?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ this.Signed.GetHashCode();
                hash = (hash * 397) ^ (Codec?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
