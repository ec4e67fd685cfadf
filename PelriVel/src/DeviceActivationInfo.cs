/*
 * Immutable pair of an activation status and an email; the status serializes to JSON as its enum
 * name rather than a number.
 */
using Equals;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel
{
  [Equatable]
  public partial class DeviceActivationInfo
  {
    [JsonConverter(typeof(StringEnumConverter))]
    public DeviceActivationStatus Status { get; }
    public string Email { get; }

    public DeviceActivationInfo(DeviceActivationStatus status, string email)
    {
      Status = status;
      Email = email;
    }
  }
}
