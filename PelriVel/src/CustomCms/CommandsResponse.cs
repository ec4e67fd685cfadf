using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelriVel.CustomCms
{
    public sealed class CommandsResponse
    {
        public string AppToken { get; }

        public IReadOnlyCollection<DeviceCommand> Commands { get; }

        [JsonConstructor]
        public CommandsResponse(string appToken, IReadOnlyCollection<DeviceCommand> commands)
        {
            AppToken = appToken;
            // A null or missing commands list becomes empty, so callers never see null.
            Commands = commands ?? new List<DeviceCommand>();
        }
    }
}
