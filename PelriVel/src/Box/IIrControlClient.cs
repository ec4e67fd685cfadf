/*
 * Starts IR pairing mode with a timeout and exposes an IrPairingModeEnd event.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel.Box
{
    public interface IIrControlClient
    {
        event EventHandler IrPairingModeEnd;

        Task StartIrControlPairingMode(TimeSpan modeTimeout);
    }
}
