namespace PelriVel.Wifi
{
	public sealed class ProxyCredentials
	{
		public string Username { get; }
		public string Password { get; }

		/// <summary>
		/// Both values are stored as given, with no checks; either may be null.
		/// </summary>
		public ProxyCredentials(string username, string password)
		{
			Username = username;
			Password = password;
		}
	}
}
