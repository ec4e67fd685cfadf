// Stand-in for the old core server, the peer of CyvoLin's ClassSock (ClientDll), written from ClassSock:
// it announces itself on 127.0.0.1 by UDP (port 4001, SET_IP), takes the device's login on TCP
// 127.0.0.1:1285, hands it a session key, then sends the commands typed on its input as
// "code data" lines (e.g. "2201" or "2017") and prints the device's answers. It never registers
// the device (no 2202).
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OldCoreServer
{
    class Program
    {
        static Code Codes = new Code();
        static SerializationJson Json = new SerializationJson();
        static string OpenKey = new license("").GetOpenKey();
        // A key of 20 characters or fewer, which ClassSock takes as a session key.
        static string SessionKey = Guid.NewGuid().ToString("N").Substring(0, 16);

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 1285);
            listener.Start();
            new Thread(Announce) { IsBackground = true }.Start();
            Console.WriteLine("Old core server on 127.0.0.1:1285");
            while (true)
            {
                Socket device = listener.AcceptSocket();
                byte[] buffer = new byte[131072];
                int count = device.Receive(buffer);
                Console.WriteLine("Login: " + Codes.Decrypt(Take(buffer, count), OpenKey));
                // The device's signature is empty, so the session key is sent under "".
                device.Send(Codes.Encrypt(SessionKey + "\n", ""));
                new Thread(() => Commands(device)) { IsBackground = true }.Start();
                while ((count = Receive(device, buffer)) > 0)
                {
                    RequestAnswer answer = (RequestAnswer)Json.DeSerialization(Codes.Decrypt(Take(buffer, count), SessionKey));
                    Console.WriteLine(answer.code + " " + answer.message + " " + (answer.Data == null ? "" : Encoding.UTF8.GetString(answer.Data)));
                }
                Console.WriteLine("Device disconnected");
            }
        }

        static void Announce()
        {
            using (UdpClient udp = new UdpClient())
            {
                RequestAnswer setIp = new RequestAnswer(4003, null, "0", Encoding.UTF8.GetBytes("127.0.0.1"));
                byte[] data = Codes.Encrypt(Json.Serialization(setIp) + "\n", OpenKey);
                while (true)
                {
                    udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 4001));
                    Thread.Sleep(2000);
                }
            }
        }

        static void Commands(Socket device)
        {
            string line;
            while ((line = Console.ReadLine()) != null && device.Connected)
            {
                string[] part = line.Trim().Split(new[] { ' ' }, 2);
                int code;
                if (!int.TryParse(part[0], out code))
                {
                    continue;
                }
                RequestAnswer request = new RequestAnswer(code, new ArrayList(), Codes.ListsCode[code].message, part.Length > 1 ? Encoding.UTF8.GetBytes(part[1]) : new byte[0]);
                device.Send(Codes.Encrypt(Json.Serialization(request) + "\n", SessionKey));
            }
        }

        static int Receive(Socket device, byte[] buffer)
        {
            try
            {
                return device.Receive(buffer);
            }
            catch (SocketException)
            {
                return 0;
            }
        }

        static byte[] Take(byte[] buffer, int count)
        {
            byte[] data = new byte[count];
            Array.Copy(buffer, data, count);
            return data;
        }
    }
}
