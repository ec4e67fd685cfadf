using System.ComponentModel.DataAnnotations;
using PelriVel;

namespace DorreNex
{
    /// <summary>
    /// The support server the tunnel goes to, and the key the device makes for it.
    /// </summary>
    public class SshTunnelHandlerConfig
    {
        [NonEmptyString]
        public string KeyFilePath { get; private set; }
        [NonEmptyString]
        public string Host { get; private set; }
        [Range(1, 65535)]
        public int Port { get; private set; }
        [NonEmptyString]
        public string User { get; private set; }

        /// <summary>
        /// The server's port that reaches LocalPort on the device.
        /// </summary>
        [Range(1, 65535)]
        public int RemotePort { get; private set; }
        [Range(1, 65535)]
        public int LocalPort { get; private set; }
    }
}
