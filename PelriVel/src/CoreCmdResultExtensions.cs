/*
 * Turns a CoreCmdResult reply code into the project's Result type, so callers can handle core
 * replies like any other success or failure.
 */
namespace PelriVel
{
    public static class CoreCmdResultExtensions
    {
        /// <summary>
        /// Busy, Error and ErrorMode all share CoreError; only unrecognised values get
        /// UnknownError.
        /// </summary>
        public static Result ToResult(this CoreCmdResult result)
        {
            switch (result)
            {
                case CoreCmdResult.Ok:
                    return Result.Ok();
                case CoreCmdResult.Busy:
                    return Result.Fail(ApiErrors.CoreError, "Core is busy");
                case CoreCmdResult.Error:
                    return Result.Fail(ApiErrors.CoreError, "Core response is error");
                case CoreCmdResult.ErrorMode:
                    return Result.Fail(ApiErrors.CoreError, "Core is in error mode");
                default:
                    // Reached by any value outside the four named cases, such as an integer cast
                    // to the enum; the raw value goes into the message text.
                    return Result.Fail(ApiErrors.UnknownError, $"Unknown core response: {result}");
            }
        }
    }
}
