/*
 * Tracks bootloader writes for devices keyed by serial number. Results maps a serial to a
 * WriteBootloaderStatus, and TaskQueue and CurrentTask expose BootloaderTask items.
 * WriteBootloader takes one file path and a collection of serials, and WaitAllTasks returns a Task
 * callers can await.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.Box
{
    public interface IBootloaderManager
    {
        IReadOnlyDictionary<string, WriteBootloaderStatus> Results { get; }

        IEnumerable<BootloaderTask> TaskQueue { get; }

        BootloaderTask CurrentTask { get; }

        string BootloaderFilePath { get; }

        string BootloaderPackageName { get; }

        int TaskCount { get; }
        
        TimeSpan ExpectedWriteTime { get; }

        void WriteBootloader(string path, IReadOnlyCollection<string> deviceSerialNumbers);

        void ResetResult(string deviceSerialNumber);

        void Cancel();

        string GetBootloaderPackageVersion();

        Task WaitAllTasks();
    }
}
