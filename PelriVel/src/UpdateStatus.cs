/*
 * Update states serialized as strings through StringEnumConverter. The strings are the camelCase
 * EnumMember names, such as "hasUpdate", rather than numeric values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PelriVel
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UpdateStatus
    {
        [EnumMember(Value = "noUpdate")]
        NoUpdate,

        [EnumMember(Value = "updating")]
        Updating,

        [EnumMember(Value = "hasUpdate")]
        HasUpdate,

        [EnumMember(Value = "downloading")]
        Downloading
    }
}
