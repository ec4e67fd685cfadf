/*
 * Disposable server with Start and Stop that raises CommandsReceivedEvent carrying a CommandSet.
 */
using System;
using System.Net.Sockets;

namespace PelriVel.ArtNet
{
    public interface IArtNetServer : IDisposable
    {
        event EventHandler<CommandSet> CommandsReceivedEvent;

        void Start();

        void Stop();
    }
}
