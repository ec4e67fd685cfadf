/*
 * Sends JSON commands to the IR client over a TCP connection and turns any message read back from
 * it into a pairing-mode-end event. Settings are copied from the config at construction, where the
 * address string is parsed into an IPAddress. Each send first connects if the client is not
 * connected, then writes one newline-terminated UTF-8 JSON line. Failures are logged and rethrown
 * to the caller.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using TcpEx;

#nullable enable
namespace Box
{
    public class IrControlClient : IIrControlClient
    {
        public TcpClientEx<byte[]> Client { get; }
        public IPAddress Address { get; }
        public int Port { get; }
        public TimeSpan Timeout { get; }
        public event EventHandler? IrPairingModeEnd;

        public IrControlClient(TcpClientEx<byte[]> client, IrClientConfig config)
        {
            Client = client;
            Address = IPAddress.Parse(config.Address);
            Port = config.Port;
            Timeout = config.ConnectionTimeout;
            Client.MessageReadEvent += OnMessageRead;
        }

        private void OnMessageRead(object sender, byte[] e)
        {
            // Every message read from the client, whatever its bytes, is taken as the end of
            // pairing mode.
            Logger.Debug("Read message from IR client");
            IrPairingModeEnd?.Invoke(this, EventArgs.Empty);
        }

        public Task StartIrControlPairingMode(TimeSpan modeTimeout)
        {
            // The cast truncates TotalSeconds, so a 90.7 second mode timeout is sent as 90.
            var request = new IrClientRequest("add_remote", (int)modeTimeout.TotalSeconds);
            return SendMessage(request);
        }

        private async Task SendMessage(object message)
        {
            try
            {
                if (!Client.Connected)
                {
                    await Client.Connect(Address, Port, Timeout).ConfigureAwait(false);
                }

                string json = Utilities.SerializeJson(message) + "\n";

                byte[] messageBytes = Encoding.UTF8.GetBytes(json);

                await Client.WriteAsync(messageBytes).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                Logger.Error("Can't connect to IR client: timeout error");
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Can't send message to IR client: " + ex.Message);
                throw;
            }
        }
    }
}
