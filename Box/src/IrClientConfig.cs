/*
 * Holds the address, port and connect timeout for reaching the IR client; the Range attribute
 * keeps the timeout between half a second and ten seconds.
 */
using PelriVel;
using System;
using System.ComponentModel.DataAnnotations;

#nullable enable
namespace Box
{
    public class IrClientConfig
    {
        [IpString]
        public string Address { get; private set; } = null!;

        [Port]
        public int Port { get; private set; }

        [Range(typeof(TimeSpan), "00:00:00.500", "00:00:10")]
        public TimeSpan ConnectionTimeout { get; private set; }

        /// <summary>
        /// Leaves Address null, despite its non-null declared type, and the other values at their
        /// defaults.
        /// </summary>
        public IrClientConfig()
        {
        }

        public IrClientConfig(string address, int port, TimeSpan timeout)
        {
            Address = address;
            Port = port;
            ConnectionTimeout = timeout;
        }
    }
}
