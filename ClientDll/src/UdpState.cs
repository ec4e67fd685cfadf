using System.Net;
using System.Net.Sockets;

/// <summary>
/// Holds a client together with its endpoint so both pass around as one object.
/// </summary>
internal class UdpState
{
    internal UdpClient client;
    internal IPEndPoint endPoint;
    internal UdpState(UdpClient client, IPEndPoint endPoint)
    {
        this.client = client;
        this.endPoint = endPoint;
    }
}
