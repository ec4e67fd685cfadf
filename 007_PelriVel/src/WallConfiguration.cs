using System;
using System.Collections.Generic;
using Equals;
using Newtonsoft.Json;

namespace PelriVel
{
  [Equatable]
  public partial class WallConfiguration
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
  }
}
