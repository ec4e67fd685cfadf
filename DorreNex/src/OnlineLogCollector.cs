using System;
using System.Collections.Generic;
using System.Linq;
using PelriVel;

namespace DorreNex
{
    /// <summary>
    /// Keeps the last QueueSize service log records and core messages for the app's online logs:
    /// the records come from the message logger, the messages from the core's events.
    /// </summary>
    public class OnlineLogCollector : IOnlineLogCollector
    {
        private const int DefaultQueueSize = 1000;

        private readonly object _lock = new object();
        private readonly Queue<CoreMessage> _coreLogs = new Queue<CoreMessage>();
        private readonly Queue<CrmLogRecord> _crmLogs = new Queue<CrmLogRecord>();

        /// <summary>
        /// Starts at DefaultQueueSize, 1000 entries per queue; SetQueueSize changes both queues
        /// together.
        /// </summary>
        public int QueueSize { get; private set; } = DefaultQueueSize;

        public OnlineLogCollector(IMessageLogger messageLogger, ICoreService coreService)
        {
            // These handlers are never removed, so the collector stays subscribed for as long as
            // the logger and the core service live.
            messageLogger.LogEvent += (sender, record) => Add(_crmLogs, record);

            coreService.CoreEvent += (sender, e) =>
            {
                if (e.Message != null)
                {
                    Add(_coreLogs, e.Message);
                }
            };
        }

        public List<CoreMessage> GetCoreLogs(DateTimeOffset startTime)
        {
            var start = CoreUtils.GetCoreTimestamp(startTime);
            lock (_lock)
            {
                // ToList copies the matching entries inside the lock, so later adds do not affect
                // the caller's list.
                return _coreLogs.Where(m => m.Date >= start).ToList();
            }
        }

        public List<CrmLogRecord> GetCrmLogs(DateTimeOffset startTime)
        {
            var start = CoreUtils.GetCoreTimestamp(startTime);
            lock (_lock)
            {
                return _crmLogs.Where(r => r.Date >= start).ToList();
            }
        }

        public void SetQueueSize(int size)
        {
            lock (_lock)
            {
                // Shrinking drops the oldest entries at once. A size of 0 or less empties both
                // queues, and each later record is dropped as soon as it is added.
                QueueSize = size;
                Trim(_coreLogs);
                Trim(_crmLogs);
            }
        }

        private void Add<T>(Queue<T> queue, T item)
        {
            lock (_lock)
            {
                queue.Enqueue(item);
                Trim(queue);
            }
        }

        private void Trim<T>(Queue<T> queue)
        {
            // Dequeue removes the oldest entry first; with QueueSize 1000, the 1001st add evicts
            // the first record.
            while (queue.Count > QueueSize)
            {
                queue.Dequeue();
            }
        }
    }
}
