/*
 * Chooses an action for each reset button release by how long the button was held, and ends the
 * LED pairing pattern when the IR client reports that pairing mode has finished.
 */
using System;
using PelriVel;
using PelriVel.Box;
using PelriVel.Platform;

#nullable enable
namespace Box
{
    public class ResetButtonHandler
    {
        public ILedService LedService { get; }
        public IIrControlClient IrControlClient { get; }
        public IResetButtonWatcher ButtonWatcher { get; }
        public IDeviceResetHandler DeviceResetHandler { get; }

        public ResetButtonHandler(IResetButtonWatcher buttonWatcher, ILedService ledService, IIrControlClient irControlClient, IDeviceResetHandler deviceResetHandler)
        {
            ButtonWatcher = buttonWatcher;
            LedService = ledService;
            IrControlClient = irControlClient;
            DeviceResetHandler = deviceResetHandler;
            IrControlClient.IrPairingModeEnd += OnIrPairingModeEnd;
            ButtonWatcher.ButtonReleasedEvent += OnResetButtonRelease;
        }

        private void OnIrPairingModeEnd(object sender, EventArgs e) => LedService.StopIrControlPairingMode();

        private void OnResetButtonRelease(object sender, TimeSpan pressTimeSpan)
        {
            // Over 15 seconds plays the dance and resets. Under 5 seconds starts IR pairing for
            // one minute. Anything from 5 to 15 seconds inclusive only resets: 16 s dances, 15 s
            // and 5 s reset, and 3 s pairs.
            if (pressTimeSpan > TimeSpan.FromSeconds(15))
            {
                Logger.Info("Dance!");
                // The animation is not awaited, so the device reset starts while the dance is
                // playing.
                LedService.PlayDanceAnimation();
                DeviceResetHandler.ResetDevice();
            }
            else if (pressTimeSpan < TimeSpan.FromSeconds(5))
            {
                Logger.Info("Start IR remote control pairing");
                IrControlClient.StartIrControlPairingMode(TimeSpan.FromMinutes(1));
                LedService.StartIrControlPairingMode();
            }
            else
            {
                Logger.Info("Reset device");
                DeviceResetHandler.ResetDevice();
            }
        }
    }
}
