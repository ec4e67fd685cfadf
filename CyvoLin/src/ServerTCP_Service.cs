/*
 * Runs a local TCP server on port 1337 that accepts connections asynchronously and hands each
 * accepted socket to a SocketChatClient, starting its receive callback. GetIPAddress is a separate
 * static helper that resolves a host name to its first IPv4 address.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CyvoLin;
namespace CyvoLin
{
	class ServerTCP_Service
	{
		Socket listener;
		/// <summary>
		/// Returns the first InterNetwork address in DNS order, or an empty string if none exists
		/// or the lookup throws.
		/// </summary>
		public static string GetIPAddress(string hostname)
		{
			try {
				IPHostEntry host;
				host = Dns.GetHostEntry(hostname);
				foreach (IPAddress ip in host.AddressList) {
					if (ip.AddressFamily == AddressFamily.InterNetwork) {
						return ip.ToString ();
					}
				}
			}
			catch(Exception ex) {
				Console.WriteLine ("Error GetIPAddress = " + ex.ToString ());
			}

			return String.Empty;
		}
		public ServerTCP_Service ()
		{
			listener = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			string ip = "127.0.0.1";
			listener.Bind (new IPEndPoint (IPAddress.Parse (ip), 1337));
			listener.Listen (10);
			listener.BeginAccept (this.OnConnectRequest, listener);
		}
		public void OnConnectRequest (IAsyncResult ar)
		{
			try 
			{
				Socket socketAux = (Socket)ar.AsyncState;
				try {
					this.NewConnection (socketAux.EndAccept (ar));
				}
				catch (Exception ex) {
					Console.WriteLine ("Error OnConnectRequest = " + ex.ToString ());
				}
				// Re-arming here, outside the inner try, keeps the accept loop running after one
				// failed EndAccept.
				socketAux.BeginAccept (this.OnConnectRequest, socketAux);
			}
			catch (Exception ex) {
				Console.WriteLine ("Error OnConnectRequest = " + ex.ToString ());
			}

		}
		public void NewConnection (Socket sockClient)
		{
			SocketChatClient socketNewClient = new SocketChatClient (sockClient);                        
			socketNewClient.SetupRecieveCallback();
			Console.WriteLine ("Accept client USD");
		}

	}
}
