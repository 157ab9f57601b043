/*
 * Gathers the four service singletons (client, connection server, media, web gateway) in one
 * object. The private constructor makes Instance, created once when the class is initialised, the
 * only instance.
 */
namespace Cynotor.Ng.Connections.Vtp.Private
{
	/// <summary>
	/// The tunnel's services, reached as cynotor.ng.connections.vtp.
	/// </summary>
	public class Vtp
	{
		public Cynotor.Ng.Connections.Vtp.Client client = ClientImplementation.Instance;
		public Cynotor.Ng.Connections.Vtp.ConnectionServer connectionserver = ConnectionServerImplementation.Instance;
		public Cynotor.Ng.Connections.Vtp.Media media = MediaImplementation.Instance;
		public Cynotor.Ng.Connections.Vtp.WebGateway webgateway = WebGatewayImplementation.Instance;

		private Vtp() { }
		internal static readonly Vtp Instance = new Vtp();
	}
}
