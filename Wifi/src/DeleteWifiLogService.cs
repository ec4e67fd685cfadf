/*
 * Runs on the service interval and deletes each file directly in /var/log whose name begins with
 * "netserver.debug_". The match is ordinal and so case-sensitive, and subdirectories are not
 * searched.
 */
using System;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using PelriVel.Services;

namespace Wifi
{
    public class DeleteWifiLogService : Service
    {
        public IFileSystem FileSystem { get; }

        public DeleteWifiLogService(IFileSystem fileSystem, TimeSpan runInterval)
            : base("DeleteWifiLogService", runInterval)
        {
            FileSystem = fileSystem;
        }

        protected override Task RunMethod()
        {
            string directory = "/var/log";
            // Only the file name is compared, so a name like "netserver.debug_1" matches but
            // "Netserver.debug_1" does not.
            var files = FileSystem.Directory.EnumerateFiles(directory).Where(f => FileSystem.Path.GetFileName(f).StartsWith("netserver.debug_", StringComparison.Ordinal));
            foreach (var filename in files)
            {
                FileSystem.File.Delete(filename);
            }
            return Task.CompletedTask;
        }
    }
}
