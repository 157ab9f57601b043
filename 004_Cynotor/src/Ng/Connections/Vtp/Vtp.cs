namespace Cynotor.Ng.Connections.Vtp
{
	/// <summary>
	/// Result of Client.Start. Connected comes once the tunnel to a proxy is up and the proxy
	/// access server was asked; systemReferenceClient is what ConnectionServer, Media and
	/// WebGateway Start take as their first argument. Failed ends the tunnel.
	/// </summary>
	public interface IClient
	{
		void Connected(object systemReferenceClient, object clientReferenceClient);
		void Failed(object systemReferenceClient, object clientReferenceClient, string description);
	}

	/// <summary>
	/// The tunnel to a proxy (one TLS link carrying channels). With enforcedProxy (an IPv4
	/// address) that proxy is used without probing; with null one is chosen from the proxies in
	/// ISettings, or from the emergency proxies when there are none.
	/// </summary>
	public interface Client
	{
		void Start(IClient interfaceClient, object clientReference, out object systemReference, ISettings settings, string enforcedProxy);
		void Cancel(ref object systemReference);
	}

	public interface IConnectionServer
	{
		void Connected(object systemReference, object clientReference);
		/// <summary>
		/// One message from the connection server; the bytes are valid only during the call.
		/// </summary>
		void Data(object systemReference, object clientReference, byte[] data, int offset, int count);
		void Failed(object systemReference, object clientReference, string reason);
	}

	/// <summary>
	/// A channel of the tunnel to the connection server: the "connectionserver" address the proxy
	/// access server gave (port 443 when it gave none), or endpointAddress / endpointPort where
	/// they are not null. Start returns false, and systemReference stays null, when no channel
	/// could be requested.
	/// </summary>
	public interface ConnectionServer
	{
		bool Start(object systemReferenceVtpClient, IConnectionServer interFace, object clientReferenceConnection, out object systemReferenceConnection, string endpointAddress, int? endpointPort);
		void Cancel(ref object systemReference);
		void Send(object systemReference, byte[] data);
		void Send(object systemReference, byte[] data, int offset, int count);
	}

	public interface IMedia
	{
		/// <summary>
		/// One RTP payload (without RTP header), with the sequence number and timestamp rebuilt
		/// from the tunnel's one-byte sequence.
		/// </summary>
		void RtpData(object systemReference, object clientReference, byte[] data, int offset, int count, short sequenceNumber, int timestamp);
		void Failed(object systemReference, object clientReference, string description);
	}

	/// <summary>
	/// An RTP channel of the tunnel to host:port; fixed-size payloads when payloadSize is given,
	/// otherwise variable ones. Send takes the payload without the RTP header. Start returns false
	/// when no channel is free.
	/// </summary>
	public interface Media
	{
		bool Start(object systemReferenceVtpClient, IMedia interFace, object clientReferenceConnection, out object systemReferenceConnection, string host, int port, byte payloadType, int samplesPerFrame, int? payloadSize);
		void Cancel(ref object systemReference);
		void Send(object systemReference, byte[] data);
		void Send(object systemReference, byte[] data, int offset, int count);
	}

	public interface IWebGateway
	{
		/// <summary>
		/// One chunk of the answer's body; final is true for the last.
		/// </summary>
		void Data(object systemReference, object clientReference, byte[] data, bool final);
		void Failed(object systemReference, object clientReference, string reason);
	}

	/// <summary>
	/// Fetches url through the "vtpwebgateway" end point the proxy access server gave; Start
	/// returns false when there is none.
	/// </summary>
	public interface WebGateway
	{
		bool Start(object systemReferenceVtpClient, IWebGateway interFace, object clientReferenceWebGateway, out object systemReferenceWebGateway, string url);
		void Cancel(ref object systemReference);
		void Send(object systemReference, byte[] data);
		void Send(object systemReference, byte[] data, int offset, int count);
	}
}
