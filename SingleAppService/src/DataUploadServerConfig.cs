using System;
using System.ComponentModel.DataAnnotations;
using System.Security.Authentication;
using PelriVel;

namespace SingleAppService
{
	/// <summary>
	///     Describes configuration for the upload server.
	/// </summary>
	public class DataUploadServerConfig
	{
		/// <summary>
		///     Minimum chunk size in kilobytes which the server can accept.
		/// </summary>
		[Range(1, 1024)]
		public int MinChunkSizeKb { get; set; }

		/// <summary>
		///     Maximum chunk size in kilobytes which the server can provide.
		/// </summary>
		[Range(512, 10240)]
		public int MaxChunkSizeKb { get; set; }

		/// <summary>
		///     Default chunk count.
		/// </summary>
		[Range(1, 200)]
		public int DefaultChunkCount { get; set; }

		/// <summary>
		///     Defines the IP address of the file upload server.
		/// </summary>
		[IpString] public string Address { get; set; }

		/// <summary>
		///     Defines a string containing a path to a .PFX file holding a certificate for HTTPS protocol.
		/// </summary>
		[NonEmptyString] public string SslCertificatePath { get; set; }

		/// <summary>
		///     A time interval for which the server will wait for a response on a file chunk request.
		/// </summary>
		[Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
		public TimeSpan RequestTimeout { get; set; }

		/// <summary>
		///     SSL/TLS protocol which shall be used.
		/// </summary>
		public SslProtocols SslProtocol { get; set; }
	}
}
