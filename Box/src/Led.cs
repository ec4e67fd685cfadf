/*
 * Drives an LED through a text file that holds 0 or 1. The constructor reads the current state
 * from the file. SetMode writes On or Off directly, while Pulse starts a background loop that
 * alternates the file for the configured intervals until a later SetMode cancels it. If the file
 * is missing, reads and writes silently do nothing.
 */
using PelriVel;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Box
{
    public sealed class Led : IDisposable
    {
        private readonly TimeSpan _pulseOnInterval;
        private readonly TimeSpan _pulseOffInterval;
        private CancellationTokenSource _cancellationTokenSource;

        public string Filename { get; }
        public LedMode Mode { get; private set; }

        private readonly object _lockObject = new object();

        public Led(string filename, TimeSpan pulseOnInterval, TimeSpan pulseOffInterval)
        {
            Filename = filename;
            _pulseOnInterval = pulseOnInterval;
            _pulseOffInterval = pulseOffInterval;

            ReadMode();
        }

        public void SetMode(LedMode newMode)
        {
            lock (_lockObject)
            {
                // Repeated calls with the same mode change nothing, so a second Pulse does not
                // start a second loop.
                if (newMode == Mode)
                {
                    return;
                }

                // Leaving Pulse only cancels the loop, and the new mode is then written below;
                // entering Pulse from On or Off starts a loop with a fresh token.
                if (Mode == LedMode.Pulse)
                {
                    _cancellationTokenSource?.Cancel();
                }
                else if (newMode == LedMode.Pulse)
                {
                    _cancellationTokenSource?.Dispose();
                    _cancellationTokenSource = new CancellationTokenSource();
                    Task.Run(() => PulseCycle(_cancellationTokenSource.Token));
                }

                Mode = newMode;
                WriteModeToFile(Mode);
            }
        }

        private void WriteModeToFile(LedMode mode)
        {
            if (!File.Exists(Filename))
            {
                return;
            }

            switch (mode)
            {
                case LedMode.Off:
                    File.WriteAllText(Filename, "0");
                    break;
                case LedMode.On:
                    File.WriteAllText(Filename, "1");
                    break;
                // Pulse has no file value; PulseCycle writes the alternating values.
                case LedMode.Pulse:
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(LedMode)} value: {mode}");
            }
        }

        /// <summary>
        /// The delays do not take the token, so a cancel takes effect only when the current on or
        /// off delay ends, and either check then exits without another write.
        /// </summary>
        private async Task PulseCycle(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                WriteModeToFile(LedMode.On);
                await Task.Delay(_pulseOnInterval).ConfigureAwait(false);

                if (token.IsCancellationRequested)
                {
                    return;
                }

                WriteModeToFile(LedMode.Off);
                await Task.Delay(_pulseOffInterval).ConfigureAwait(false);
            }
        }

        private void ReadMode()
        {
            if (!File.Exists(Filename))
            {
                Logger.Info("Trying to read LED state, but appropriate file does not exist");
                return;
            }

            string state = File.ReadAllText(Filename).Trim();

            // Only an exact 0 after trimming counts as off; any other content, including an empty
            // file, is read as On, and Pulse is never read back.
            if (state == "0")
            {
                Mode = LedMode.Off;
            }
            else
            {
                Mode = LedMode.On;
            }
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
