/*
 * Holds a log queue of settable size and returns core or CRM log records from a given start time.
 */
using System;
using System.Collections.Generic;

namespace PelriVel
{
    public interface IOnlineLogCollector
    {
        int QueueSize { get; }

        List<CoreMessage> GetCoreLogs(DateTimeOffset startTime);

        List<CrmLogRecord> GetCrmLogs(DateTimeOffset startTime);

        void SetQueueSize(int size);
    }
}
