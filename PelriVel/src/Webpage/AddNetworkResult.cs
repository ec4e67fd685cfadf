/*
 * Immutable outcome of adding a network: the two factories are the only way to create one, and an
 * error carries an empty SSID rather than null.
 */
namespace PelriVel.Webpage
{
	public class AddNetworkResult
	{
		public bool IsOk { get; }
		public string Message { get; }
		public string Ssid { get; }

		private AddNetworkResult(bool isOk, string message, string ssid)
		{
			IsOk = isOk;
			Message = message;
			Ssid = ssid;
		}

		public static AddNetworkResult Error(string message)
		{
			return new AddNetworkResult(false, message, "");
		}

		public static AddNetworkResult Success(string message, string ssid)
		{
			return new AddNetworkResult(true, message, ssid);
		}
	}
}
