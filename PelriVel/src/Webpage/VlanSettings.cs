/*
 * Immutable VLAN settings: a flag for whether VLAN is used, and an unsigned id stored unchecked.
 */
namespace PelriVel.Webpage
{
    public sealed class VlanSettings
    {
        public VlanSettings(bool isVlan, uint id)
        {
            this.IsVlan = isVlan;
            this.Id = id;
        }

        public bool IsVlan { get; }
        
        public uint Id { get; }
    }
}
