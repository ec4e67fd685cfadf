/*
 * Activates the device for an email within a platform connect timeout, or resets activation.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel
{
    public interface IDeviceActivator
    {
        Task<ActivationResponse> ActivateDevice(string email, TimeSpan platformConnectTimeout);

        void ResetActivation();
    }
}
