/*
 * Fetches the platform schedule in CRM device mode and copies only its manual power action into
 * the locally stored schedule scheme. The fetched day schedules are converted but then dropped.
 * Only ManualPowerAction reaches the repository, and only when it differs from the stored one.
 */
namespace Box.PowerManagement
{
    using System;
    using System.Threading.Tasks;
    using PelriVel;
    using PelriVel.Box;
    using PelriVel.Platform;
    using PelriVel.PowerManagement;
    using PelriVel.Services;

    /// <summary>
    /// Platform actions service.
    /// </summary>
    public sealed class PlatformScheduleService : Service
    {
        public IScheduleProvider ScheduleProvider { get; }
        public IDeviceModeManager DeviceModeManager { get; }
        public IScheduleRepository ScheduleRepository { get; }
        public IPlatformScheduleSchemeConverter ScheduleSchemeConverter { get; }

        /// <summary>
        /// The iteration interval goes to the base Service along with the service name.
        /// </summary>
        public PlatformScheduleService(
            IScheduleProvider scheduleProvider,
            IDeviceModeManager deviceModeManager,
            IScheduleRepository scheduleRepository,
            IPlatformScheduleSchemeConverter scheduleSchemeConverter,
            TimeSpan iterationInterval)
            : base(nameof(PlatformScheduleService), iterationInterval)
        {
            this.ScheduleRepository = scheduleRepository;
            this.ScheduleProvider = scheduleProvider;
            this.DeviceModeManager = deviceModeManager;
            this.ScheduleSchemeConverter = scheduleSchemeConverter;
        }

        /// <inheritdoc/>
        protected override async Task RunMethod()
        {
            // In any other device mode, the platform is not queried at all.
            if (this.DeviceModeManager.DeviceMode != DeviceMode.Crm)
            {
                return;
            }

            HttpResponse<PlatformScheduleScheme> scheduleResponse = await this.ScheduleProvider.GetSchedule().ConfigureAwait(false);
            // A non-OK response is ignored, leaving the stored scheme as it was.
            if (scheduleResponse.IsOk)
            {
                ScheduleScheme scheduleScheme = this.ScheduleSchemeConverter.Convert(scheduleResponse.Value);
                this.UpdateSchedule(scheduleScheme.ManualPowerAction);
            }
        }

        /// <summary>
        /// Writes a new manual action into the stored scheme through With and keeps the rest of the
        /// scheme. A null action never clears a stored one. An equal action skips the save, so the
        /// repository is not rewritten on every run.
        /// </summary>
        public void UpdateSchedule(PowerAction platformManualPowerAction)
        {
            ScheduleScheme currSchedule = this.ScheduleRepository.GetScheduleScheme();
            if (platformManualPowerAction != null && !platformManualPowerAction.Equals(currSchedule.ManualPowerAction))
            {
                ScheduleScheme newSchedule = currSchedule.With(platformManualPowerAction);
                this.ScheduleRepository.SaveScheduleScheme(newSchedule);
            }
        }
    }
}
