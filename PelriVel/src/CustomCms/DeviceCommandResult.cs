namespace PelriVel.CustomCms
{
    /// <summary>
    /// The app API's answer to one custom CMS command.
    /// </summary>
    public sealed class DeviceCommandResult
    {
        public int Id { get; }

        public string Method { get; }

        public string Route { get; }

        public int Status { get; }

        public object Body { get; }

        public DeviceCommandResult(int id, string method, string route, int status, object body)
        {
            Id = id;
            Method = method;
            Route = route;
            Status = status;
            Body = body;
        }
    }
}
