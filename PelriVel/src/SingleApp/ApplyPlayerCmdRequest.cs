/*
 * Immutable JSON request naming a player command, with an optional time and an optional list of
 * target device serial numbers; only the command is required, and it travels as its enum member
 * name.
 */
namespace PelriVel.SingleApp
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class ApplyPlayerCmdRequest
    {
        public ApplyPlayerCmdRequest(
            SingleAppPlayerCmdCode cmd,
            DateTimeOffset? time = null,
            IReadOnlyList<string> deviceSerialNumbers = null)
        {
            this.Cmd = cmd;
            // Optional values stay null when omitted, and Newtonsoft writes them as JSON null
            // unless the serializer settings ignore nulls.
            this.Time = time;
            this.DeviceSerialNumbers = deviceSerialNumbers;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(Required = Required.Always)]
        public SingleAppPlayerCmdCode Cmd { get; }

        public DateTimeOffset? Time { get; }

        public IReadOnlyList<string> DeviceSerialNumbers { get; }
    }
}
