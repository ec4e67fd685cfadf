/*
 * A no-op LED service: it always reports the default state, and every operation does nothing, with
 * its tasks already completed.
 */
using System.Threading.Tasks;
using PelriVel.Box;
using PelriVel.Services;

namespace Box
{
    public class FakeLedService : ILedService, IInitializable
    {
        public LedState LedState => LedState.Default;

        public Task Initialize() => Task.CompletedTask;

        public Task PlayDanceAnimation() => Task.CompletedTask;

        public Task PlayResetAnimation() => Task.CompletedTask;

        public void StartIrControlPairingMode() {}

        public void StopIrControlPairingMode() {}
    }
}
