/*
 * Wraps a connected TCP client so byte messages can be sent to the core.
 */
using TcpEx;
using PelriVel;

namespace CoreService
{
	public sealed class CoreClient : ICoreClient
	{
		readonly ITcpClient<byte[]> _client;

		public CoreClient(ITcpClient<byte[]> client)
		{
			_client = client;
		}

		public void Send(byte[] bytes) => _client.WriteAsync(bytes);
	}

}
