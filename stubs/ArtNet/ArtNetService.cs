// Stand-in for the ArtNet library's ArtNet.Crm (not served), written from its callers:
// the Box service that runs the Art-Net server and hands its commands to the controller.
using System;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.ArtNet;
using PelriVel.Services;

namespace ArtNet.Crm
{
    public sealed class ArtNetService : Service, IDisposable
    {
        public IArtNetServer Server { get; }
        public IArtNetServiceController Controller { get; }

        public ArtNetService(IArtNetServer server, IArtNetServiceController controller)
            : base(nameof(ArtNetService), TimeSpan.MaxValue)
        {
            Server = server;
            Controller = controller;
            Server.CommandsReceivedEvent += OnCommandsReceived;
        }

        private async void OnCommandsReceived(object sender, CommandSet commands)
        {
            try
            {
                await Controller.HandleCommands(commands).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Art-Net commands error: {ex.Message}");
            }
        }

        protected override Task OnStart()
        {
            Server.Start();
            return Task.CompletedTask;
        }

        protected override void OnStop() => Server.Stop();

        protected override Task RunMethod() => Task.CompletedTask;

        public void Dispose()
        {
            Server.CommandsReceivedEvent -= OnCommandsReceived;
            Server.Dispose();
        }
    }
}
