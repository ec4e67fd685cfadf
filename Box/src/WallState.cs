namespace Box
{
    using System.Collections.Generic;
    using System.Collections.Immutable;

    /// <summary>
    /// Keeps one value per device serial number; a device never set reads as the default value
    /// given at construction.
    /// </summary>
    public class WallState<T>
    {
        private readonly T _defaultValue;
        private ImmutableDictionary<string, T> _states = ImmutableDictionary<string, T>.Empty;

        public WallState(T defaultValue)
        {
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// A null list sets nothing.
        /// </summary>
        public void SetDeviceState(T value, IEnumerable<string> deviceSerialNumbers)
        {
            if (deviceSerialNumbers == null)
            {
                return;
            }

            foreach (string serialNumber in deviceSerialNumbers)
            {
                _states = _states.SetItem(serialNumber, value);
            }
        }

        public T GetDeviceState(string deviceSerialNumber) => _states.TryGetValue(deviceSerialNumber, out T value) ? value : _defaultValue;
    }
}
