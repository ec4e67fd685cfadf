using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace CyvoLin.Tests
{
    public class SocketLibTests
    {
        [Fact]
        public void SendsCommandAndReceivesReplyLinesThroughItsEvent()
        {
            // Port 0 lets the OS pick a free port, which is then read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
                {
                    // The server answers one line with "\r\n". The second ReadLine keeps the
                    // connection open until the client disconnects.
                    var line = reader.ReadLine();
                    writer.Write("got " + line.Trim() + "\r\n");
                    reader.ReadLine();
                }
            });

            var received = new BlockingCollection<string>();
            var socket = new Socket_LIB(port);
            // The event may be raised on another thread. The BlockingCollection lets the test wait
            // up to 5 s for each message.
            socket.OnRecive += m => received.Add(m);

            Assert.True(socket.Connect("", false));
            Assert.True(socket.Send("get_title"));

            string message;
            Assert.True(received.TryTake(out message, 5000));
            // "CONNECTED" comes through the same event before any reply. The reply arrives with
            // its "\r\n" still attached.
            Assert.Equal("CONNECTED", message);
            Assert.True(received.TryTake(out message, 5000));
            Assert.Equal("got get_title\r\n", message);

            socket.Disconnect();
            listener.Stop();
        }

        [Fact]
        public void ReportsDisconnectedWhenNothingListens()
        {
            // The port was free a moment ago, and with nothing listening on it the connection is
            // refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string message = null;
            var socket = new Socket_LIB(port);
            socket.OnRecive += m => message = m;

            // The message is checked right after Connect with no wait, so "DISCONNECTED" has to be
            // raised before Connect returns false.
            Assert.False(socket.Connect("", false));
            Assert.Equal("DISCONNECTED", message);
            socket.Disconnect();
        }
    }
}
