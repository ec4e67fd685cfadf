using System;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Services;

namespace DorreNex
{
    /// <summary>
    /// While enabled, moves the core's playback forward by Step at every run. Only Setup starts and
    /// stops it.
    /// </summary>
    public class FastPlaybackService : Service, IFastPlaybackService
    {
        public ICoreService CoreService { get; }

        public TimeSpan Step { get; private set; }

        public FastPlaybackService(ICoreService coreService, TimeSpan updateInterval)
            : base(nameof(FastPlaybackService), updateInterval)
        {
            CoreService = coreService;
        }

        public void Setup(bool enabled, TimeSpan step)
        {
            Step = step;
            if (enabled)
            {
                Start();
            }
            else
            {
                Stop();
            }
        }

        protected override async Task RunMethod()
        {
            var position = await CoreService.GetMediaPlaybackTime().ConfigureAwait(false);
            CoreService.Seek(position + Step);
        }
    }
}
