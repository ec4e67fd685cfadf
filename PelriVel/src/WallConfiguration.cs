using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using Equals;
using Newtonsoft.Json;

namespace PelriVel
{
  [Equatable]
  public partial class WallConfiguration : IEquatable<WallConfiguration>
  {
    [JsonProperty(Required = Required.Always)]
    public string Name { get; }

    /// <summary>
    /// Required.Always makes deserialization fail when this key is absent or null.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public IReadOnlyList<string> DeviceSerialNumbers { get; }

    [JsonProperty(Required = Required.Always)]
    public int Width { get; }

    [JsonProperty(Required = Required.Always)]
    public int Height { get; }

    public WallConfiguration(string name, int width, int height, IReadOnlyList<string> deviceSerialNumbers)
    {
      Name = name;
      // A null list is stored as an empty array, so callers can enumerate without a null check.
      DeviceSerialNumbers = deviceSerialNumbers ?? Array.Empty<string>();
      Width = width;
      Height = height;
    }

    [GeneratedCode("Equals.Fody", "4.0.1.0")]
    [DebuggerNonUserCode]
    static bool EqualsInternal(WallConfiguration left, WallConfiguration right)
    {
      if (!Equals(left.Name, right.Name)) return false;
      if (left.DeviceSerialNumbers == null
          ? right.DeviceSerialNumbers != null
          : right.DeviceSerialNumbers == null || !left.DeviceSerialNumbers.SequenceEqual(right.DeviceSerialNumbers)) return false;
      if (!Equals(left.Width, right.Width)) return false;
      if (!Equals(left.Height, right.Height)) return false;
      return true;
    }

    [GeneratedCode("Equals.Fody", "4.0.1.0")]
    [DebuggerNonUserCode]
    public bool Equals(WallConfiguration other)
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
      return obj.GetType() == GetType() && EqualsInternal(this, (WallConfiguration)obj);
    }

    [GeneratedCode("Equals.Fody", "4.0.1.0")]
    [DebuggerNonUserCode]
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = (hash * 397) ^ (Name?.GetHashCode() ?? 0);
        if (DeviceSerialNumbers != null)
        {
          foreach (var item in DeviceSerialNumbers)
          {
            hash = (hash * 397) ^ (item?.GetHashCode() ?? 0);
          }
        }
        hash = (hash * 397) ^ this.Width.GetHashCode();
        hash = (hash * 397) ^ this.Height.GetHashCode();
        return hash;
      }
    }
  }
}
