using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using TcpEx;
using Xunit;

namespace DorreNex.Tests.TcpEx
{
    public class TcpExTests
    {
        [Fact]
        public async Task ServerAndClientExchangeFramedMessages()
        {
            var config = new TcpClientConfig();
            using var server = new TcpServer<byte[]>(JsonMessageProcessor.Factory(), config);
            var received = new TaskCompletionSource<string>();
            server.ClientMessageReadEvent += async (client, m) =>
            {
                if (m == null)
                {
                    return;
                }

                received.TrySetResult(Encoding.UTF8.GetString(m));
                await ((ITcpClient<byte[]>)client).WriteAsync(Encoding.UTF8.GetBytes("{\"answer\":\"}\"}"));
            };
            // A handler that subscribes while the server is still announcing the client gets the
            // first message too.
            var readByConnection = new TaskCompletionSource<string>();
            server.ConnectEvent += (_, client) =>
            {
                System.Threading.Thread.Sleep(300);
                client.MessageReadEvent += (_, m) => readByConnection.TrySetResult(Encoding.UTF8.GetString(m));
            };
            server.Start(IPAddress.Loopback, 0);

            using var clientEx = new TcpClientEx<byte[]>(new JsonMessageProcessor(), new TcpClientConfig(backgroundMessageProcess: false));
            await clientEx.Connect(IPAddress.Loopback, server.Port, TimeSpan.FromSeconds(5));
            await clientEx.WriteAsync(Encoding.UTF8.GetBytes("noise{\"a\":{\"b\":1}}"));

            Assert.Equal("{\"a\":{\"b\":1}}", await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal("{\"a\":{\"b\":1}}", await readByConnection.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal("{\"answer\":\"}\"}", Encoding.UTF8.GetString(await clientEx.ReadAsync().WaitAsync(TimeSpan.FromSeconds(5))));
        }

        public static IEnumerable<object[]> Processors()
        {
            yield return new object[] { new JsonMessageProcessor(), "x{\"t\":\"a{\\\"\"}{\"n\":[{}]}", new[] { "{\"t\":\"a{\\\"\"}", "{\"n\":[{}]}" } };
            yield return new object[] { new DelimiterMessageProcessor(Encoding.ASCII.GetBytes("\r\n")), "one\r\n\r\ntwo\r\n", new[] { "one", "", "two" } };
            yield return new object[] { new LengthPrefixMessageProcessor(), Prefixed("hello", "", "world"), new[] { "hello", "", "world" } };
        }

        [Theory]
        [MemberData(nameof(Processors))]
        public async Task ProcessorSplitsStreamArrivingInPieces(IMessageProcessor<byte[]> processor, string stream, string[] expected)
        {
            var network = new NetworkStreamEx(new PiecewiseStream(Encoding.UTF8.GetBytes(stream), 3), 16);
            var messages = new List<string>();
            byte[] message;
            while ((message = await processor.ReadAsync(network)) != null)
            {
                messages.Add(Encoding.UTF8.GetString(message));
            }

            Assert.Equal(expected, messages);
        }

        [Fact]
        public async Task RawProcessorPassesWhatArrivesAndLengthPrefixRefusesOversizedMessages()
        {
            var raw = await new RawMessageProcessor(8).ReadAsync(new NetworkStreamEx(new PiecewiseStream(Encoding.UTF8.GetBytes("abcdef"), 4), 16));
            Assert.Equal("abcd", Encoding.UTF8.GetString(raw));

            var tooLong = new NetworkStreamEx(new MemoryStream(Encoding.UTF8.GetBytes(Prefixed("123456"))), 16);
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => new LengthPrefixMessageProcessor(5).ReadAsync(tooLong));
        }

        private static string Prefixed(params string[] messages)
        {
            return string.Concat(messages.Select(m => Encoding.Latin1.GetString(BitConverter.GetBytes(m.Length)) + m));
        }

        /// <summary>Stream that hands out its bytes at most a few at a time, as a network does.</summary>
        private class PiecewiseStream : MemoryStream
        {
            private readonly int _piece;

            public PiecewiseStream(byte[] data, int piece) : base(data)
            {
                _piece = piece;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return base.Read(buffer, offset, Math.Min(count, _piece));
            }

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken token)
            {
                return Task.FromResult(Read(buffer, offset, count));
            }
        }
    }
}
