/*
 * Reports the device as registered on every query, unconditionally.
 */
using PelriVel;

namespace DorreNexStaging.Models.Fakes
{
  public sealed class FakeRegistrationStatusProvider : IRegistrationStatusProvider
  {
    public bool IsDeviceRegistered => true;
  }
}
