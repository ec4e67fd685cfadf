/*
 * Defines LedState and an initializable LED service. The service reports the current state, plays
 * dance and reset animations asynchronously, and starts or stops IR pairing mode.
 */
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel.Box
{
    public enum LedState
    {
        Default,
        IrControlPairing,
        Reset,
        Dance
    }

    public interface ILedService : IInitializable
    {
        LedState LedState { get; }

        Task PlayDanceAnimation();

        Task PlayResetAnimation();

        void StartIrControlPairingMode();

        void StopIrControlPairingMode();
    }
}
