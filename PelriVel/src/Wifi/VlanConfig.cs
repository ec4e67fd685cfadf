namespace PelriVel.Wifi
{
    /// <summary>
    /// Wifi VLAN configuration.
    /// </summary>
    /// <param name="IsEnabled">
    /// Is VLAN support enabled.
    /// </param>
    /// <param name="Id">VLAN ID.</param>
    public sealed record VlanConfig(
         bool IsEnabled,
         uint Id)
    {
        /// <summary>
        /// Shared instance; value equality makes any (false, 1) config equal this default.
        /// </summary>
        public static readonly VlanConfig DefaultConfig = new VlanConfig(IsEnabled: false, 1);
    }
}
