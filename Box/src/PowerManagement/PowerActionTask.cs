/*
 * Waits until a power action's scheduled time and then applies it through the device power
 * manager. IsReady reports completion whether the action ran, was cancelled or threw.
 */
namespace Box.PowerManagement
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using PelriVel;
    using PelriVel.Box;
    using PelriVel.PowerManagement;

    /// <summary>
    /// Power action task.
    /// </summary>
    public sealed class PowerActionTask
    {
        public IDevicePowerManager PowerManager { get; }
        public ITimeProvider TimeProvider { get; }
        public PowerAction Action { get; }
        public bool IsReady { get; private set; } = false;
        public CancellationToken Token { get; }

        public PowerActionTask(PowerAction action, IDevicePowerManager powerManager, ITimeProvider timeProvider, CancellationToken token)
        {
            this.Action = action ?? throw new ArgumentNullException(nameof(action));
            this.PowerManager = powerManager ?? throw new ArgumentNullException(nameof(powerManager));
            this.TimeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
            this.Token = token;
        }

        public async Task RunTask()
        {
            // The delay is positive when the action lies ahead: an action at 10:00:05 checked at
            // 10:00:00 gives 5 s. A past time gives a negative span, and the action runs at once.
            var delay = this.Action.Time - this.TimeProvider.UtcTime;

            Logger.Debug($"Run power action: power on is {this.Action.Power}, time is {this.Action.Time}, delay: {delay}");

            try
            {
                if (delay > TimeSpan.Zero)
                {
                    await Task.Delay(delay, this.Token).ConfigureAwait(false);
                }

                // A null device list is passed, so the power manager chooses the target devices.
                await this.PowerManager.SetDevicePower(this.Action.Power, null).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // This is reached when the token is cancelled during the wait or the power call.
                // Cancellation is only logged here, and any other exception still propagates.
                Logger.Debug($"Cancel power action: power on is {this.Action.Power}, time is {this.Action.Time}");
            }
            finally
            {
                // Set in finally, so a caller polling IsReady sees the task as finished after
                // success, cancellation or an exception.
                this.IsReady = true;
            }
        }
    }
}
