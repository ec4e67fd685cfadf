/*
 * A persistent tick clock. The tick count is loaded from the configured file at construction. Each
 * service run waits UpdateInterval, adds its whole seconds to the count and saves the count back.
 * CurrentTime is DateTimeOffset.MinValue plus that many seconds, so it measures accumulated run
 * time, not wall-clock time.
 */
using System;
using PelriVel.Services;
using System.Threading.Tasks;

namespace PelriVel
{
    public class DeviceTimer : Service, ITimer, IInitializable
    {
        private long _tickCount;
        public TimerConfig Config { get; }
        public DateTimeOffset CurrentTime => DateTimeOffset.MinValue + TimeSpan.FromSeconds(_tickCount);

        public DeviceTimer(TimerConfig config) : base("DeviceTimer", TimeSpan.Zero)
        {
            Config = config;
            _tickCount = ReadTickCount();
        }

        private long ReadTickCount()
        {
            // A missing or unparsable file yields 0, which starts the clock at
            // DateTimeOffset.MinValue.
            if (Utilities.TryParse(Config.TickFilePath, long.Parse, out long res))
                return res;
            return 0;
        }

        private void WriteTickCount() => Utilities.SafeSave(Config.TickFilePath, _tickCount.ToString());

        protected override async Task RunMethod()
        {
            await Task.Delay(Config.UpdateInterval).ConfigureAwait(false);
            // Fractional seconds are dropped: an interval of 2.5 s adds 2 ticks.
            _tickCount += (int)Config.UpdateInterval.TotalSeconds;
            WriteTickCount();
        }
    }
}
