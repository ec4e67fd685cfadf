/*
 * Drives device power from a stored schedule scheme. Each load, reload or change event passes the
 * scheme to HandleScheduleScheme, which cancels the running cycle and starts a new one. That cycle
 * generates CurrentSchedule and may apply the current or manual power action. In Schedule mode it
 * then keeps applying the next planned action until cancelled. Repository and time zone events are
 * subscribed in the constructor and removed in Dispose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using PelriVel.PowerManagement;
using PelriVel.Services;

namespace Box.PowerManagement
{
	public sealed class ScheduleHandler : IScheduleHandler, IInitializable, IDisposable
	{
		/// <summary>
		/// Replaced each time a scheme is handled; cancelling it stops the previous cycle loop at
		/// its next check.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		/// <summary>
		/// Task of the latest cycle; it completes when the cycle returns, for example after a
		/// non-Schedule scheme or after cancellation.
		/// </summary>
		private Task _runningTask;

		public IScheduleRepository ScheduleRepository { get; }
		public ITimeZoneManager TimeZoneManager { get; }
		public IScheduleGenerator ScheduleGenerator { get; }
		public IDevicePowerManager PowerManager { get; }
		public ITimeProvider TimeProvider { get; }
		public IReadOnlySchedule CurrentSchedule { get; private set; }

		public bool IsScheduleRunning => !_runningTask.IsCompleted;

		public ScheduleHandler(IDevicePowerManager powerManager, IScheduleGenerator scheduleGenerator,
			IScheduleRepository scheduleRepository, ITimeZoneManager timeZoneManager, ITimeProvider timeProvider)
		{
			ScheduleRepository = scheduleRepository;
			TimeZoneManager = timeZoneManager;
			ScheduleGenerator = scheduleGenerator;
			PowerManager = powerManager;
			TimeProvider = timeProvider;

			// Subscribed here so that scheme edits and time zone changes restart the cycle;
			// Dispose unsubscribes both.
			ScheduleRepository.ScheduleSchemeChanged += OnScheduleSchemeChanged;
			TimeZoneManager.TimeZoneChanged += OnTimeZoneChanged;
		}

		public Task Initialize()
		{
			LoadScheduleScheme();

			if (CurrentSchedule.Actions.Count > 0)
				Logger.Debug("Schedule is loaded");
			return Task.CompletedTask;
		}

		/// <summary>
		/// Restarts the cycle. handleManualPowerActionWithoutSchedule applies the scheme's manual
		/// action when the scheme yields no actions, and handleFirstPowerAction applies the action
		/// in effect now. The call returns as soon as the cycle reaches its first await.
		/// </summary>
		private void HandleScheduleScheme(ScheduleScheme scheduleScheme, bool handleManualPowerActionWithoutSchedule, bool handleFirstPowerAction)
		{
			// Cancelled before being replaced, so that two cycles do not keep switching power
			// together.
			_cancellationTokenSource?.Cancel();
			_cancellationTokenSource?.Dispose();
			_cancellationTokenSource = new CancellationTokenSource();

			_runningTask = HandleScheduleSchemeCycle(scheduleScheme, handleManualPowerActionWithoutSchedule, handleFirstPowerAction,
				_cancellationTokenSource.Token);
		}

		private void OnTimeZoneChanged(object sender, TimeZoneInfo e)
		{
			ReloadScheduleScheme();
		}

		private async Task HandleScheduleSchemeCycle(ScheduleScheme scheduleScheme, bool handleManualPowerActionWithoutSchedule, bool handleFirstPowerAction, CancellationToken token)
		{
			CurrentSchedule = ScheduleGenerator.Generate(scheduleScheme, 14);
			// With no scheme or no generated actions nothing is scheduled; at most the manual
			// power action is applied, and only when the caller asks for it.
			if (scheduleScheme == null || CurrentSchedule.Actions.Count == 0)
			{
				var manualPowerAction = scheduleScheme?.ManualPowerAction;
				if (handleManualPowerActionWithoutSchedule && manualPowerAction != null)
					await PowerManager.SetDevicePower(manualPowerAction.Power).ConfigureAwait(false);
				return;
			}

			if (handleFirstPowerAction)
			{
				// GetActions returns a pair: Item1 is the action in effect at the given UTC time,
				// and Item2 is the next one.
				var currentActions = CurrentSchedule.GetActions(TimeProvider.UtcTime);
				var currentAction = currentActions.Item1;
				if (currentAction != null)
					await PowerManager.SetDevicePower(currentAction.Power).ConfigureAwait(false);
			}

			// Only Schedule mode keeps switching at planned times; other modes stop after applying the
			// current action.
			if (scheduleScheme.PowerMode != PowerMode.Schedule)
				return;
			while (!token.IsCancellationRequested)
			{
				try
				{
					var powerActions = CurrentSchedule.GetActions(TimeProvider.UtcTime);
					var nextAction = powerActions.Item2;
					// When the generated schedule has run out, it is regenerated from the same
					// scheme and queried again.
					if (nextAction is null)
					{
						CurrentSchedule = ScheduleGenerator.Generate(scheduleScheme, 14);
						powerActions = CurrentSchedule.GetActions(TimeProvider.UtcTime);
						nextAction = powerActions.Item2;
					}

					var powerTask = new PowerActionTask(nextAction, PowerManager, TimeProvider, token);
					// Awaited before looping, so the next lookup happens only after this action's
					// task finishes.
					await powerTask.RunTask().ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					// Errors do not end the loop; it logs the error and waits 10 seconds before
					// trying again.
					Logger.Info("Power manager error: " + ex.GetMessage());
					await Task.Delay(TimeSpan.FromSeconds(10)).ConfigureAwait(false);
				}
			}
		}

		public void LoadScheduleScheme()
		{
			var scheduleScheme = ScheduleRepository.GetScheduleScheme();
			// Startup path: applies the action in effect now, never the manual action.
			HandleScheduleScheme(scheduleScheme, false, true);
		}
		
		public void ReloadScheduleScheme()
		{
			var scheduleScheme = ScheduleRepository.GetScheduleScheme();
			// In Schedule mode the current planned action is not reapplied.
			HandleScheduleScheme(scheduleScheme, false, scheduleScheme.PowerMode != PowerMode.Schedule);
		}

		private void OnScheduleSchemeChanged(object sender, ScheduleScheme scheduleScheme)
		{
			// Only this path applies the manual action when the new scheme yields no schedule.
			HandleScheduleScheme(scheduleScheme, true, scheduleScheme.PowerMode != PowerMode.Schedule);
		}

		public void Dispose()
		{
			ScheduleRepository.ScheduleSchemeChanged -= OnScheduleSchemeChanged;
			TimeZoneManager.TimeZoneChanged -= OnTimeZoneChanged;
			_cancellationTokenSource?.Cancel();
			_cancellationTokenSource?.Dispose();
		}
	}
}
