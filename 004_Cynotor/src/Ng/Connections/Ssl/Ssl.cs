using System.Net;

namespace Cynotor.Ng.Connections.Ssl
{
    /// <summary>
    /// Result of Client.Start, as for Tcp.IClient. In Success the caller sets the interface and
    /// reference that the new connection reports to; a connection left without an interface is closed.
    /// </summary>
    public interface IClient
    {
        void Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection);
        void Failed(object systemReferenceClient, object clientReferenceClient, string description);
    }

    /// <summary>
    /// Outgoing TLS connects.
    /// </summary>
    public interface Client
    {
        void Start(IClient interfaceClient, object clientReference, out object systemReference, string endpoint, int port, DataProtocol dataProtocol, bool allowUntrustedServerCertificate, string displayName, string useClientCertificateWithName);
        void Cancel(object systemReference);
        void Cancel(ref object systemReference);
    }

    /// <summary>
    /// An open TLS connection, as handed to IClient.Success.
    /// </summary>
    public interface Connection
    {
        void Send(object systemReference, byte[] data);
        void Send(object systemReference, byte[] data, int offset, int count);
        void Cancel(object systemReference);
        void Cancel(ref object systemReference);
        void Stop(object systemReference);
        void Stop(ref object systemReference);
        void DisableWatchdog(object systemReference);
        void SetInterface(object systemReference, IConnection interFace);
        string RemoteEndPoint(object systemReference);
        IPEndPoint RemoteEndPointIP(object systemReference);
        IPEndPoint LocalEndPointIP(object systemReference);
    }
}
