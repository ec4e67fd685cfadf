/*
 * Exception carrying an Error value; its message is built from that Error, and ToString returns
 * only the Error's text.
 */
using System;

namespace PelriVel
{
  public sealed class ErrorResultException : Exception
  {
    /// <summary>
    /// The three standard constructors keep this UnknownError default.
    /// </summary>
    public Error Error { get; } = Error.UnknownError;

    public ErrorResultException(Error error) : base(error.ToString())
    {
      Error = error ?? throw new ArgumentNullException(nameof(error));
    }

    public ErrorResultException()
    {
    }

    public ErrorResultException(string message) : base(message)
    {
    }

    public ErrorResultException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public override string ToString()
    {
      return Error.ToString();
    }
  }
}
