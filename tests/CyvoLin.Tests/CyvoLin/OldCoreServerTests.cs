using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace CyvoLin.Tests
{
    [Collection("CyvoLin")]
    public class OldCoreServerTests
    {
        private readonly CyvoLinRun run;

        public OldCoreServerTests(CyvoLinRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// The test is the old core server: announced by UDP on 127.0.0.1, it takes the device's
        /// login on 1285 and never registers it, so a media request is refused as not activated.
        /// </summary>
        [Fact]
        public void FindsTheOldCoreServerAndRefusesMediaWhileNotActivated()
        {
            if (run.PassedInView(typeof(OldCoreServerTests)))
            {
                return;
            }

            var codes = new Code();
            var json = new SerializationJson();
            string openKey = new license("").GetOpenKey();
            // The listener has to be running before the first announcement, so that the device's
            // connection to 1285 finds it.
            var listener = new TcpListener(IPAddress.Loopback, 1285);
            listener.Start();
            try
            {
                Task<Socket> accept = listener.AcceptSocketAsync();
                using (var udp = new UdpClient())
                {
                    byte[] setIp = codes.Encrypt(json.Serialization(new RequestAnswer(4003, null, "0", Encoding.UTF8.GetBytes("127.0.0.1"))) + "\n", openKey);
                    // The announcement is sent again every second, for up to 60 tries, until the
                    // device connects, because one datagram can be lost or can arrive before the
                    // device listens on 4001.
                    for (int i = 0; i < 60 && !accept.IsCompleted; i++)
                    {
                        udp.Send(setIp, setIp.Length, new IPEndPoint(IPAddress.Loopback, 4001));
                        accept.Wait(1000);
                    }
                }
                Socket device = accept.Result;
                byte[] buffer = new byte[65536];
                int count = device.Receive(buffer);
                // One Receive is taken to hold the whole login. It must decrypt with the open key
                // and contain a space.
                Assert.Contains(" ", codes.Decrypt(Take(buffer, count), openKey));

                // The session key goes first; the FILE_GET_START request after it is already
                // encrypted with that key.
                device.Send(codes.Encrypt("sessionkey123\n", ""));
                device.Send(codes.Encrypt(json.Serialization(new RequestAnswer(2006, new ArrayList(), "FILE_GET_START", Encoding.UTF8.GetBytes("clip.mp4"))) + "\n", "sessionkey123"));

                // The refusal has up to 30 seconds to arrive; after that Receive throws and the
                // test fails.
                device.ReceiveTimeout = 30000;
                count = device.Receive(buffer);
                var answer = (RequestAnswer)json.DeSerialization(codes.Decrypt(Take(buffer, count), "sessionkey123"));
                Assert.Equal(3003, answer.code);
                Assert.Equal("ERROR_MODE\nNotActivation", Encoding.UTF8.GetString(answer.Data));
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// This copies only the bytes that Receive filled, because decrypting the whole 64 KB
        /// buffer would include stale bytes.
        /// </summary>
        private static byte[] Take(byte[] buffer, int count)
        {
            byte[] data = new byte[count];
            Array.Copy(buffer, data, count);
            return data;
        }
    }
}
