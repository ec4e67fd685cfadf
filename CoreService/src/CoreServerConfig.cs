/*
 * Settings for the core TCP server: listen address and port, a request timeout limited to between
 * 10 milliseconds and one minute, and logging switches.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using PelriVel;

namespace CoreService
{
    public class CoreServerConfig
    {
        [IpString]
        public string Address { get; set; }

        [Port]
        public int Port { get; set; }

        [Range(typeof(System.TimeSpan), "00:00:00.010", "00:01:00")]
        public System.TimeSpan RequestTimeout { get; set; }
        public bool LogCoreMessages { get; set; }
        /// <summary>
        /// CoreServer treats a null list here as empty.
        /// </summary>
        public List<CoreCmdCode> SkipLogCodes { get; private set;  }
    }
}
