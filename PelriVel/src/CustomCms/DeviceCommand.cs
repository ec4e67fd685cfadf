using Newtonsoft.Json;

namespace PelriVel.CustomCms
{
    /// <summary>
    /// A command from the custom CMS: an app API request to run on the device.
    /// </summary>
    public sealed class DeviceCommand
    {
        public int Id { get; }

        public string Method { get; }

        public string Route { get; }

        public object Body { get; }

        [JsonConstructor]
        public DeviceCommand(int id, string method, string route, object body)
        {
            Id = id;
            Method = method;
            Route = route;
            Body = body;
        }
    }
}
