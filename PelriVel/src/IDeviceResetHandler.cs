/*
 * Resets and erases content on the devices named by serial number.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel
{
    public interface IDeviceResetHandler : IResetable
    {
        Task<Result> EraseContent(IEnumerable<string> deviceSerialNumbers);
    }
}
