/*
 * Enums used by the update page. ProblemType has no EnumMember values, so its lowercase member
 * names are what gets written. The device mode maps Crm to "cloud-cms", and bootloader status
 * numbers run 0 to 4.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace PelriVel.Webpage
{
    public enum ProblemType
    {
        error = 0,
        warning = 1,
        info = 2,
        success = 3
    }

    public enum WebpageDeviceMode
    {
        [EnumMember(Value = "cloud-cms")] Crm,
        [EnumMember(Value = "player")] Player,
    }

    public enum WebpageDeviceBootloadStatus
    {
        /// <summary>
        /// Default (0) is also what an uninitialized field of this type holds.
        /// </summary>
        Default = 0,
        Queue = 1,
        Updating = 2,
        Success = 3,
        Error = 4,
    }
}
