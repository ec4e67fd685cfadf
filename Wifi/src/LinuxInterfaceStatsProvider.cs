/*
 * Tells whether a network interface is receiving traffic by reading its rx_packets counter from
 * sysfs on each call. Each reading goes into a per-interface TimeQueue created with
 * MaxIntervalWithoutChanges, and the interface is reported working when any held sample differs
 * from the current one. FakeInterfaceStatsProvider always reports working.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using TimeQueue;
using PelriVel;
using PelriVel.Wifi;

namespace Wifi
{
    public class LinuxInterfaceStatsProvider : IInterfaceStatsProvider
    {
        public IFileSystem FileSystem { get; }
        public System.TimeSpan MaxIntervalWithoutChanges { get; }

        /// <summary>
        /// Keyed by interface name, and a queue is created the first time a name is asked about.
        /// </summary>
        private readonly Dictionary<string, TimeQueue<int>> _packetCountQueueMap;
        private readonly object _lockObject = new object();

        public LinuxInterfaceStatsProvider(IFileSystem fileSystem, System.TimeSpan maxIntervalWithoutChanges)
        {
            FileSystem = fileSystem;
            MaxIntervalWithoutChanges = maxIntervalWithoutChanges;
            _packetCountQueueMap = new Dictionary<string, TimeQueue<int>>();
        }

        public static string InterfaceStatsFilename(string interfaceName) => $"/sys/class/net/{interfaceName}/statistics/rx_packets";

        /// <summary>
        /// The map lock makes concurrent first calls for one name share a single queue.
        /// </summary>
        private TimeQueue<int> GetPacketCountQueue(string interfaceName)
        {
            lock (_lockObject)
            {
                if (_packetCountQueueMap.TryGetValue(interfaceName, out TimeQueue<int> queue))
                {
                    return queue;
                }
                var newQueue = new TimeQueue<int>(MaxIntervalWithoutChanges);
                _packetCountQueueMap[interfaceName] = newQueue;

                return newQueue;
            }
        }

        public bool IsInterfaceWorking(string interfaceName)
        {
            TimeQueue<int> counter = GetPacketCountQueue(interfaceName);
            string filename = InterfaceStatsFilename(interfaceName);
            // Throws if the stats file is missing or does not contain an integer.
            int packetCount = int.Parse(FileSystem.File.ReadAllText(filename));
            lock (counter)
            {
                counter.Add(packetCount);
            }
            // With one sample there is nothing to compare, so the interface is assumed to be
            // working.
            if (counter.Count <= 1)
            {
                return true;
            }
            // Samples 100, 100, 100 give false, while 100, 105 give true, because 100 differs from
            // 105.
            return counter.Any(count => packetCount != count);
        }
    }

    public class FakeInterfaceStatsProvider : IInterfaceStatsProvider
    {
        public bool IsInterfaceWorking(string interfaceName) => true;
    }
}
