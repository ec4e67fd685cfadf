/*
 * Immutable pair of a numeric error code and its message, neither of them validated.
 */
namespace PelriVel.SingleApp
{
    public class ErrorResponse
    {
        public int Code { get; }
        public string Message { get; }

        public ErrorResponse(int code, string message)
        {
            Code = code;
            Message = message;
        }
    }
}
