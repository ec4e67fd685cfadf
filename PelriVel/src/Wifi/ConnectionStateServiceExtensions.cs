/*
 * Polls the connection-state service about once a second until it reports Ok or the timeout runs
 * out, and returns the last state it saw, which is Ok on success.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel.Wifi
{
	public static class ConnectionStateServiceExtensions
	{
		public static async Task<NetworkConnectionState> WaitForPlatformConnection(this IConnectionStateService service, TimeSpan timeout)
		{
			if (service == null)
			{
				throw new ArgumentNullException(nameof(service));
			}

			DateTimeOffset start = Utilities.UtcTime;
			// Starts as Ok, so a zero or negative timeout skips the loop and returns Ok without
			// ever querying the service.
			NetworkConnectionState state = NetworkConnectionState.Ok;
			while (Utilities.UtcTime - start < timeout)
			{
				state = await service.GetCurrentConnectionState().ConfigureAwait(false);

				if (state == NetworkConnectionState.Ok)
				{
					return state;
				}

				await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
			}

			return state;
		}
	}
}
