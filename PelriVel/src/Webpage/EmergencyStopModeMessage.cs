/*
 * Carries a single flag saying whether emergency stop mode is enabled.
 */
using Newtonsoft.Json;

namespace PelriVel.Webpage
{
    public sealed class EmergencyStopModeMessage
    {
        public bool IsEnabled { get; }

        public EmergencyStopModeMessage(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }
}
