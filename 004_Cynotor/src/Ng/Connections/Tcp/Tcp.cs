using System.Net;

namespace Cynotor.Ng.Connections.Tcp
{
    /// <summary>
    /// Result of Client.Start. In Success the caller sets the interface and reference that the new
    /// connection reports to; a connection left without an interface is cancelled.
    /// </summary>
    public interface IClient
    {
        void Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection);
        void Failed(object systemReferenceClient, object clientReferenceClient, string description);
    }

    /// <summary>
    /// Outgoing TCP connects.
    /// </summary>
    public interface Client
    {
        void Start(IClient interFace, object clientReference, out object systemReference, string endPoint, int port, DataProtocol dataprotocol, string displayName);
        void Cancel(object systemReference);
        void Cancel(ref object systemReference);
        void Stop(object systemReference);
        void Stop(ref object systemReference);
    }

    /// <summary>
    /// An open TCP connection, as handed to IClient.Success.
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
