/*
 * Immutable error code and message pair; a null message is stored as an empty string.
 */
using JetBrains.Annotations;
using Equals;

namespace PelriVel
{
    [PublicAPI]
    [Equals(DoNotAddEqualityOperators = true)]
    public sealed class Error
    {
        public int Code { get; }

        public string Message { get; }

        public Error(int code, [CanBeNull] string message)
        {
            Code = code;
            Message = message ?? "";
        }

        /// <summary>
        /// With an empty message only the code is printed, e.g. code 5 gives "Error code: 5".
        /// </summary>
        public override string ToString() => string.IsNullOrEmpty(Message)
            ? $@"Error code: {Code}" : $@"Error code: {Code}, message: {Message}";

        public static readonly Error UnknownError = new Error(ApiErrors.UnknownError, "Unknown error");
    }
}
