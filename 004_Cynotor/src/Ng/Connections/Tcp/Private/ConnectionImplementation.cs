/*
 * Stateless singleton that carries out the Connection operations for TCP connections. Every method
 * casts the opaque systemReference to a ConnectionInstance and then forwards to it or reads its
 * fields. Send, DisableWatchdog, SetInterface and the endpoint queries are explicit interface
 * implementations, so they can be reached only through a Connection reference. Cancel and Stop are
 * also public, and their ref overloads clear the caller's handle after forwarding.
 */
using System.Net;


namespace Cynotor.Ng.Connections.Tcp.Private
{
    internal class ConnectionImplementation : Connection
    {
        private ConnectionImplementation() { }

        internal static readonly ConnectionImplementation Instance = new ConnectionImplementation();

        /// <summary>
        /// Sends the whole array. The other overload sends count bytes starting at offset; for
        /// example, offset 4 and count 10 send bytes 4 through 13.
        /// </summary>
        void Connection.Send(object systemReference, byte[] data)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {
                var connectionInstance = systemReference as ConnectionInstance;
                connectionInstance.Send(data);
            }
        }

        void Connection.Send(object systemReference, byte[] data, int offset, int count)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {
                var connectionInstance = systemReference as ConnectionInstance;
                connectionInstance.Send(data, offset, count);
            }
        }

        public void Cancel(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {
                var connectionInstance = systemReference as ConnectionInstance;
                connectionInstance.Cancel();
            }
        }

        /// <summary>
        /// Forwards to Cancel(object) and then sets the caller's variable to null.
        /// </summary>
        public void Cancel(ref object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {
                Cancel(systemReference);
                systemReference = null;
            }
        }

        public void Stop(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {
                var connectionInstance = systemReference as ConnectionInstance;
                connectionInstance.Stop();
            }
        }

        /// <summary>
        /// A null handle is ignored, so a second Stop with the same variable does nothing, because
        /// the first call already nulled it.
        /// </summary>
        public void Stop(ref object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {
                if (systemReference != null)
                {
                    Stop(systemReference);
                    systemReference = null;
                }
            }
        }

        void Connection.DisableWatchdog(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {
                var connectionInstance = systemReference as ConnectionInstance;
                connectionInstance.DisableWatchdog();
            }
        }

        /// <summary>
        /// Stores the interface straight into the connection's _iConnection field, the same field
        /// the client's Success callback can set through its out argument.
        /// </summary>
        void Connection.SetInterface(object systemReference, IConnection interFace)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {

                var connectionInstance = systemReference as ConnectionInstance;
                connectionInstance._iConnection = interFace;
            }
        }

        string Connection.RemoteEndPoint(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {

                var connectionInstance = systemReference as ConnectionInstance;
                if (connectionInstance.RemoteEndPoint != null)
                    return connectionInstance.RemoteEndPoint.ToString();
                else
                    return "null";
            }
        }

        /// <summary>
        /// The as cast yields null when the endpoint is not an IPEndPoint, so callers get null both
        /// for a missing endpoint and for any other endpoint type.
        /// </summary>
        IPEndPoint Connection.RemoteEndPointIP(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {

                var connectionInstance = systemReference as ConnectionInstance;
                if (connectionInstance.RemoteEndPoint != null)
                    return connectionInstance.RemoteEndPoint as IPEndPoint;
                else
                    return null;
            }
        }
        /// <summary>
        /// Same rules as RemoteEndPointIP, applied to the local endpoint.
        /// </summary>
        IPEndPoint Connection.LocalEndPointIP(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpConnection, this))
            {

                var connectionInstance = systemReference as ConnectionInstance;
                if (connectionInstance.LocalEndPoint != null)
                    return connectionInstance.LocalEndPoint as IPEndPoint;
                else
                    return null;
            }
        }
    }
}
