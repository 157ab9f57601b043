using System.Security;

using Cynotor.Ng.Messaging;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Http.Client;
using Cynotor.Ng.Connections.Http.Client.Private;

namespace Cynotor.Ng.Connections.Http.Private
{
	/// <summary>
	/// Entry class for XSLT functions.
	/// This implementation provides the HTTP client methods.
	/// </summary>
	internal class HttpImplementation : Http
	{
		/// <summary>
		/// Shared instance used by the XSLT function entry points.
		/// </summary>
		public static readonly HttpImplementation Instance 
			= new HttpImplementation();

		public HttpImplementation()
		{
		}

		/// <summary>
		/// Always hands back the shared client implementation rather than a new one.
		/// </summary>
		public Client.Client client 
			{ get { return ClientImplementation.Instance; } }
	}
}
