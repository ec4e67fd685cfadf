namespace PelriVel.Wifi
{
	/// <summary>
	/// The proxy the device's HTTP traffic goes through; saved as JSON.
	/// </summary>
	public sealed class ProxyConfig
	{
		public RelativeUri Address { get; }
		public Port Port { get; }

		public ProxyScheme Scheme { get; }

		/// <summary>
		/// Null when the proxy needs no authentication.
		/// </summary>
		public ProxyCredentials Credentials { get; }

		public ProxyConfig(RelativeUri address, Port port, ProxyScheme scheme, ProxyCredentials credentials)
		{
			Address = address;
			Port = port;
			Scheme = scheme;
			Credentials = credentials;
		}
	}
}
