using System.Collections.Generic;

namespace PelriVel.CustomCms
{
    /// <summary>
    /// Unlike CommandsResponse, a null list is kept as null.
    /// </summary>
    public sealed class CommandResponsesRequest
    {
        public IReadOnlyList<DeviceCommandResult> Responses { get; }

        public CommandResponsesRequest(IReadOnlyList<DeviceCommandResult> responses)
        {
            Responses = responses;
        }
    }
}
