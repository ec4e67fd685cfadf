using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Equals;

namespace PelriVel
{
  [Equatable]
  public partial class AccessToken : IEquatable<AccessToken>
  {
    /// <summary>
    /// Equality is by token value, generated for this partial class.
    /// </summary>
    public string Value { get; }

    public AccessToken(string value)
    {
      Value = value;
    }

    [GeneratedCode("Equals.Fody", "4.0.1.0")]
    [DebuggerNonUserCode]
    static bool EqualsInternal(AccessToken left, AccessToken right)
    {
      if (!Equals(left.Value, right.Value)) return false;
      return true;
    }

    [GeneratedCode("Equals.Fody", "4.0.1.0")]
    [DebuggerNonUserCode]
    public bool Equals(AccessToken other)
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
      return obj.GetType() == GetType() && EqualsInternal(this, (AccessToken)obj);
    }

    [GeneratedCode("Equals.Fody", "4.0.1.0")]
    [DebuggerNonUserCode]
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = (hash * 397) ^ (Value?.GetHashCode() ?? 0);
        return hash;
      }
    }
  }
}
