/*
 * Periodically uploads stored log messages and analytic reports, and otherwise forwards calls to
 * two archive-backed stores. The base Service receives a name and the send interval. RunMethod
 * sends messages first, then analytics. Each send pass runs only when the cached connection state
 * is Ok. It first closes the current chunk into an archive, then works through the archives oldest
 * first. An unreadable archive is deleted, a successfully sent archive is deleted, and the first
 * failed send ends the pass, leaving that archive to be retried on a later run.
 */
using PelriVel;
using PelriVel.Platform;
using PelriVel.Services;
using PelriVel.Wifi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LogStorage
{
    public sealed class LogService: Service, ILogService
    {
        public IConnectionStateService ConnectionStateService { get; }

        public ILogStorage<IndexedCoreMessage> MessageLogStorage { get; }

        public ILogStorage<CoreAnalyticReport> AnalyticReportStorage { get; }

        public ILogSendingService LogSendingService { get; }

        public int CurrentSizeKb => MessageLogStorage.CurrentSizeKb + AnalyticReportStorage.CurrentSizeKb;

        public LogService(IConnectionStateService connectionStateService,
            ILogStorage<IndexedCoreMessage> messageLogStorage,
            ILogStorage<CoreAnalyticReport> analyticReportStorage,
            ILogSendingService logSendingService,
            TimeSpan sendLogInterval)
            : base("LogService", sendLogInterval)
        {
            ConnectionStateService = connectionStateService;
            MessageLogStorage = messageLogStorage;
            AnalyticReportStorage = analyticReportStorage;
            LogSendingService = logSendingService;
        }

        protected override async Task RunMethod()
        {
            // The two passes run one after the other, and each catches its own exceptions, so a
            // failure in the log pass does not stop analytics from being tried.
            await TrySendLogs().ConfigureAwait(false);
            await TrySendAnalytics().ConfigureAwait(false);
        }

        private async Task TrySendLogs()
        {
            try
            {
                if (ConnectionStateService.CachedConnectionState == NetworkConnectionState.Ok)
                {
                    // Moves the records added since the last archive into an archive, so they are
                    // sent in this same pass.
                    MessageLogStorage.ArchiveCurentChunk();

                    while (MessageLogStorage.ArchiveCount > 0)
                    {
                        LogArchive<IndexedCoreMessage> archive;
                        // An archive that cannot be read would stay oldest and fail on every pass,
                        // so it is deleted and the loop moves on to the next one.
                        if (TryGetOldestLogChunk(out archive) == false)
                        {
                            MessageLogStorage.DeleteOldestArchive();
                        }
                        else
                        {
                            var isOk = await SendLogs(archive.Records)
                                .ConfigureAwait(false);
                            // Only a confirmed send removes the archive. Both the read and the
                            // delete act on the oldest archive, so the one deleted is the one just
                            // sent.
                            if (isOk)
                            {
                                MessageLogStorage.DeleteOldestArchive();
                            }
                            else
                            {
                                // Stops at the first failure so archives are sent in order. The
                                // rest wait for the next run.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from archiving, reading or sending end the pass and are only logged, so
                // the service keeps running.
                Logger.Warn("Try send logs error: " + e.GetMessage());
            }
        }

        /// <summary>
        /// Same flow as TrySendLogs, applied to the analytic report store.
        /// </summary>
        private async Task TrySendAnalytics()
        {
            try
            {
                if (ConnectionStateService.CachedConnectionState == NetworkConnectionState.Ok)
                {
                    AnalyticReportStorage.ArchiveCurentChunk();

                    while (AnalyticReportStorage.ArchiveCount > 0)
                    {
                        if (TryGetOldestAnalyticChunk(out var archive) == false)
                        {
                            AnalyticReportStorage.DeleteOldestArchive();
                        }
                        else
                        {
                            var isOk = await SendAnalyticReports(archive.Records).ConfigureAwait(false);
                            if (isOk)
                            {
                                AnalyticReportStorage.DeleteOldestArchive();
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Try send analytics error: " + e.GetMessage());
            }
        }

        /// <summary>
        /// Turns any exception from reading into false plus an empty archive, so the caller can
        /// delete the archive instead of leaving its loop with an exception.
        /// </summary>
        private bool TryGetOldestAnalyticChunk(out LogArchive<CoreAnalyticReport> archive)
        {
            try
            {
                archive = AnalyticReportStorage.GetOldestArchive();
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("Get oldest analytic chunk error: " + e.Message);
                archive = LogArchive<CoreAnalyticReport>.Empty;
                return false;
            }
        }

        /// <summary>
        /// Same as TryGetOldestAnalyticChunk, for the message store.
        /// </summary>
        private bool TryGetOldestLogChunk(out LogArchive<IndexedCoreMessage> archive)
        {
            try
            {
                archive = MessageLogStorage.GetOldestArchive();
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("Get oldest log chunk error: " + e.Message);
                archive = LogArchive<IndexedCoreMessage>.Empty;
                return false;
            }
        }

        private async Task<bool> SendAnalyticReports(IReadOnlyCollection<CoreAnalyticReport> reports)
        {
            // A null or empty record set counts as sent, so an archive with no records is deleted
            // without a network call.
            if (reports == null || reports.Count == 0)
            {
                return true;
            }

            var platformReports = reports.Select(PlatformAnalyticReport.FromCoreReport).ToList();
            var response = await LogSendingService.SendAnalytic(platformReports).ConfigureAwait(false);
            if (response.IsError)
            {
                Logger.Info($"Analytic report sending error: {response.Status}");
            }

            // The result comes from IsOk alone. IsError only decides whether the status is logged.
            return response.IsOk;
        }

        private async Task<bool> SendLogs(IReadOnlyCollection<IndexedCoreMessage> messages)
        {
            if (messages == null || messages.Count == 0)
            {
                return true;
            }

            // Messages are converted to the platform log form before sending.
            var logs = LogUtils.ConvertToPlatformLogs(messages);

            var response = await LogSendingService.SendLogs(logs).ConfigureAwait(false);
            if (response.IsError)
            {
                Logger.Info($"Log sending error: {response.Status}");
            }

            return response.IsOk;
        }

        public void Add(CoreMessage log) => MessageLogStorage.Add(new IndexedCoreMessage(log, 0));

        public void Add(CoreAnalyticReport report) => AnalyticReportStorage.Add(report);

        public List<string> GetLogArchiveIdentifiers() => MessageLogStorage.GetArchiveIdentifiers();

        public List<string> GetAnalyticArchiveIdentifiers() => AnalyticReportStorage.GetArchiveIdentifiers();

        public LogArchive<IndexedCoreMessage> GetLogArchive(string id) => MessageLogStorage.GetArchive(id);

        public LogArchive<CoreAnalyticReport> GetAnalyticArchive(string id) => AnalyticReportStorage.GetArchive(id);

        public void ArchiveCurrentLogChunk() => MessageLogStorage.ArchiveCurentChunk();

        public void ArchiveCurrentAnalyticChunk() => AnalyticReportStorage.ArchiveCurentChunk();

        public void Clear()
        {
            MessageLogStorage.Clear();
            AnalyticReportStorage.Clear();
        }

        public bool DeleteLogArchive(string id) => MessageLogStorage.DeleteArchive(id);

        public bool DeleteAnalyticArchive(string id) => AnalyticReportStorage.DeleteArchive(id);

        /// <summary>
        /// Disposes the two stores passed to the constructor, analytics first, then messages.
        /// </summary>
        public void Dispose()
        {
            AnalyticReportStorage.Dispose();
            MessageLogStorage.Dispose();
        }
    }
}
