using System.Net;
using System.Net.Sockets;

internal class UdpState
{
    internal UdpClient c;
    internal IPEndPoint e;
    internal UdpState(UdpClient c, IPEndPoint e)
    {
        this.c = c;
        this.e = e;
    }
}
