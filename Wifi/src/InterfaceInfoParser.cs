/*
 * Reads interface details for the Wi-Fi code. GetInterfaceInfo runs networkctl, takes the first
 * output line that contains the requested name, and turns its first token into an index and its
 * last token into a state. GetDhcpServerIp takes such an index and reads the matching systemd
 * lease file to get the DHCP server address.
 */
using System;
using System.IO.Abstractions;
using System.Linq;
using PelriVel;
using PelriVel.Wifi;

namespace Wifi
{
    public class InterfaceInfoParser : IInterfaceInfoParser
    {
        public const string ConfiguredText = "configured";
        public const string ConfiguringText = "configuring";

        public ITerminal Terminal { get; }
        public IFileSystem FileSystem { get; }

        public InterfaceInfoParser(ITerminal terminal, IFileSystem fileSystem)
        {
            Terminal = terminal;
            FileSystem = fileSystem;
        }

        /// <summary>
        /// Uses a substring match, so "usb" matches a line for "usb0"; returns null when no line
        /// matches.
        /// </summary>
        private string GetInterfaceString(string interfaceName)
        {
            return Terminal.Execute("networkctl")
                       .Output.SplitWithoutEmptyEntries('\n')
                       .FirstOrDefault(s => s.Contains(interfaceName));
        }

        /// <summary>
        /// Returns null when the interface is missing; the log flag only controls logging.
        /// </summary>
        public InterfaceInfo GetInterfaceInfo(string interfaceName, bool log = false)
        {
            string interfaceString = GetInterfaceString(interfaceName);
            if (interfaceString == null)
            {
                if (log)
                {
                    Logger.Info($"Error: can't find {interfaceName} interface");
                }
                return null;
            }
            string[] parts = interfaceString.SplitWithoutEmptyEntries(' ');
            string indexText = parts[0].Trim();
            // int.Parse throws if the first token is not an integer.
            int index = int.Parse(indexText);
            // For a line "3 wlan0 wlan routable configured", the index is 3 and the state text is
            // "configured", giving Configured.
            string stateText = parts.Last().Trim();
            // Any state other than configured or configuring counts as NotConfigured.
            var state = InterfaceState.NotConfigured;

            switch (stateText)
            {
                case ConfiguredText:
                    state = InterfaceState.Configured;
                    break;
                case ConfiguringText:
                    state = InterfaceState.Configuring;
                    break;
            }

            if (log && state != InterfaceState.Configured)
            {
                Logger.Debug($"{interfaceName} interface state is {state}");
            }
            return new InterfaceInfo(index, state);
        }

        public static string GetDhcpServerInfoFilePath(int interfaceIndex) =>
            $"/run/systemd/netif/leases/{interfaceIndex}";

        public string GetDhcpServerIp(int interfaceIndex)
        {
            var ipString = FileSystem.File.ReadAllText(GetDhcpServerInfoFilePath(interfaceIndex))
                .SplitWithoutEmptyEntries('\n')
                .First(s => s.StartsWith("SERVER_ADDRESS", StringComparison.Ordinal));
            return ipString.SplitWithoutEmptyEntries('=').Last().Trim();
        }
    }
}
