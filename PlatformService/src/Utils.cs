using System.Collections.Generic;
using System.Linq;
using PelriVel.Platform;

namespace PlatformService
{
    public static class Utils
    {
        /// <summary>
        /// The newest update task is the one to install; null when there is none.
        /// </summary>
        public static DeviceUpdateTask SelectUpdateTask(IReadOnlyList<DeviceUpdateTask> updates)
        {
            return updates?.OrderByDescending(u => u.CreatedDate).FirstOrDefault();
        }
    }
}
