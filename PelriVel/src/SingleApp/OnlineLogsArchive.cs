/*
 * Snapshot of CRM log records and core messages; both sequences are copied into new lists at
 * construction, so later source changes are not seen and a null input throws.
 */
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

namespace PelriVel.SingleApp
{
    public class OnlineLogsArchive
    {
        public IReadOnlyList<CrmLogRecord> CrmLogs { get; }

        public IReadOnlyList<CoreMessage> CoreLogs { get; }

        public OnlineLogsArchive([NotNull] IEnumerable<CrmLogRecord> crmLogs,
                                 [NotNull] IEnumerable<CoreMessage> coreLogs)
        {
            CrmLogs = crmLogs.ToList();
            CoreLogs = coreLogs.ToList();
        }
    }
}
