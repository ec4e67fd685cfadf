/*
 * Wraps a wpa_supplicant state string, storing null as empty. IsWpaProcessCompleted treats four
 * finished or idle states as done, not only COMPLETED.
 */
namespace PelriVel.Wifi
{
	public sealed class WpaState
	{
		public static readonly WpaState CompletedWpaState = new WpaState("COMPLETED");

		public string State { get; }
		
		public bool IsWpaProcessCompleted()
		{
			return State == "COMPLETED" ||
				State == "INACTIVE" ||
				State == "DISCONNECTED" ||
				State == "INTERFACE_DISABLED";
		}

		public WpaState(string state)
		{
			State = state ?? "";
		}
	}
}
