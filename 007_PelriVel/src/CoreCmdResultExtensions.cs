namespace PelriVel
{
    public static class CoreCmdResultExtensions
    {
        /// <summary>
        /// Busy, Error and ErrorMode all share CommandFailure; only unrecognised values get
        /// UnknownCoreMessage.
        /// </summary>
        public static Result ToResult(this CoreCmdResult result)
        {
            switch (result)
            {
                case CoreCmdResult.Ok:
                    return Result.Ok();
                case CoreCmdResult.Busy:
                    return Result.Fail((int) ErrorCode.CommandFailure, "Core is busy");
                case CoreCmdResult.Error:
                    return Result.Fail((int) ErrorCode.CommandFailure, "Core response is error");
                case CoreCmdResult.ErrorMode:
                    return Result.Fail((int) ErrorCode.CommandFailure, "Core is in error mode");
                default:
                    return Result.Fail((int) ErrorCode.UnknownCoreMessage, $"Unknown core response: {result}");
            }
        }
    }
}
