using System;

namespace PelriVel
{
  /// <summary>
  /// The core refused a command or could not be reached.
  /// </summary>
  public sealed class CoreException : Exception
  {
    public CoreException(string message) : base(message)
    {
    }
  }
}
