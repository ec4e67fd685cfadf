/*
 * Immutable holder of a license type's name, duration text and integer type code, all set once in
 * the constructor.
 */
namespace PelriVel.Platform
{
    public class DeviceLicenseType
    {
        public string Name { get; }
        public string Duration { get; }
        public int Type { get; }

        public DeviceLicenseType(string name, string duration, int type)
        {
            Name = name;
            Duration = duration;
            Type = type;
        }
    }
}
