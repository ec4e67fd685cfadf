/*
 * Lists the three LED states: off, on or pulsing.
 */
namespace Box
{
	public enum LedMode
	{
		Off,
		On,
		Pulse
	}
}
