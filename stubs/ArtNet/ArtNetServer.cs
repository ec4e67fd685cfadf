// Stand-in for the ArtNet library's ArtNet.Crm (not served), written from its callers:
// ArtDmx packets from the socket → sequence check → channels → only the changes.
using System;
using PelriVel;
using PelriVel.ArtNet;
using ArtNet.Sockets;

namespace ArtNet.Crm
{
    public sealed class ArtNetServer : IArtNetServer
    {
        private readonly object _lockObject = new object();
        private int? _previousSequence;
        private CommandSet _previousSet;

        public IArtNetSocket Socket { get; }
        public IPacketValidator PacketValidator { get; }
        public ICommandParser CommandParser { get; }
        public ICommandFilter CommandFilter { get; }

        public event EventHandler<CommandSet> CommandsReceivedEvent;

        public ArtNetServer(IArtNetSocket socket, IPacketValidator packetValidator, ICommandParser commandParser, ICommandFilter commandFilter)
        {
            Socket = socket;
            PacketValidator = packetValidator;
            CommandParser = commandParser;
            CommandFilter = commandFilter;
            Socket.DmxPacketReceived += OnDmxPacketReceived;
        }

        private void OnDmxPacketReceived(object sender, ArtDmxPacket packet)
        {
            CommandSet changes;
            lock (_lockObject)
            {
                if (!PacketValidator.IsPacketValid(_previousSequence, packet))
                {
                    Logger.Debug($"Art-Net packet dropped, sequence {packet.Sequence} after {_previousSequence}");
                    return;
                }

                _previousSequence = packet.Sequence;
                var commands = CommandParser.GetCommands(packet.DmxData);
                changes = CommandFilter.FilterCommands(_previousSet, commands);
                _previousSet = commands;
            }

            if (changes.Commands.Count > 0)
            {
                CommandsReceivedEvent?.Invoke(this, changes);
            }
        }

        public void Start() => Socket.Open();

        public void Stop() => Socket.Close();

        public void Dispose()
        {
            Socket.DmxPacketReceived -= OnDmxPacketReceived;
            Socket.Dispose();
        }
    }
}
