using Equals;

namespace PelriVel
{
  [Equatable]
  public partial class AccessToken
  {
    /// <summary>
    /// Equality is by token value, generated for this partial class.
    /// </summary>
    public string Value { get; }

    public AccessToken(string value)
    {
      Value = value;
    }
  }
}
