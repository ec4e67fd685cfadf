/*
 * Immutable record of one child device's settings: identity and naming fields, a rotor barcode, an
 * active flag and two token values, all set once by the constructor.
 */
namespace PelriVel.Platform
{
    public class ChildDeviceSettingsConfig
    {
        public string Id { get; }
        public string Name { get; }
        public string Type { get; }
        public string Code { get; }

        public string RotorBarcode { get; }

        public bool IsActive { get; }
        public string AppToken { get; }

        public string AccessTokenHash { get; }

        /// <summary>
        /// Stores each argument as given, with no null checks or validation.
        /// </summary>
        public ChildDeviceSettingsConfig(string id, string name, string type, string code, string rotorBarcode, bool isActive, string appToken, string accessTokenHash)
        {
            Id = id;
            Name = name;
            Type = type;
            Code = code;
            RotorBarcode = rotorBarcode;
            IsActive = isActive;
            AppToken = appToken;
            AccessTokenHash = accessTokenHash;
        }
    }
}
