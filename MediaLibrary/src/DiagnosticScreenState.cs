using System.Collections.Generic;
using System.Linq;
using PelriVel;

namespace MediaLibrary
{
    /// <summary>
    /// Whether the diagnostic screen is shown, on the device as a whole and on each wall device.
    /// </summary>
    internal sealed class DiagnosticScreenState
    {
        private readonly object _lockObject = new object();
        private readonly Dictionary<string, bool> _childStates = new Dictionary<string, bool>();
        private bool _isActive;

        public bool IsDiagnosticScreenActive
        {
            get
            {
                lock (_lockObject)
                {
                    return _isActive;
                }
            }
        }

        /// <summary>
        /// A device never toggled is reported as not showing the screen.
        /// </summary>
        public bool IsChildDiagnosticScreenActive(string deviceSerialNumber)
        {
            lock (_lockObject)
            {
                return _childStates.TryGetValue(deviceSerialNumber, out var isActive) && isActive;
            }
        }

        /// <summary>
        /// A null list (a solo device, or a wall with no configuration yet) and the broadcast list
        /// set every device; otherwise only the listed devices change, and the device as a whole
        /// shows the screen while any of them does.
        /// </summary>
        public void ToggleDiagnosticScreen(bool isActive, IEnumerable<string> deviceSerialNumbers)
        {
            lock (_lockObject)
            {
                if (deviceSerialNumbers == null || Constants.BroadcastDeviceList.SequenceEqual(deviceSerialNumbers))
                {
                    foreach (var serialNumber in _childStates.Keys.ToList())
                    {
                        _childStates[serialNumber] = isActive;
                    }
                    _isActive = isActive;
                    return;
                }

                foreach (var serialNumber in deviceSerialNumbers)
                {
                    _childStates[serialNumber] = isActive;
                }
                _isActive = _childStates.Values.Any(a => a);
            }
        }
    }
}
