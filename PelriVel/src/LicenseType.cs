/*
 * License kinds Demo, Time and Sync, valued 0 to 2.
 */
namespace PelriVel
{
    public enum LicenseType
    {
        Demo,

        Time,

        Sync
    }
}
