/*
 * Stateless singleton facade for outgoing TCP connects: Start creates a ClientInstance, starts its
 * connect and hands it back through systemReference as an opaque handle. Cancel and Stop cast that
 * handle back and forward to the instance. Each call is wrapped in a function-entry trace scope.
 */
using System.Diagnostics;
using System.Net.Sockets;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Tcp.Private
{
    public class ClientImplementation  : Client
    {
        private ClientImplementation() { }

        internal static readonly ClientImplementation Instance = new ClientImplementation();

        /// <summary>
        /// The connect runs asynchronously, so when Start returns only the handle is known; the
        /// outcome arrives later as a Success or Failed call on interFace.
        /// </summary>
        public void Start(IClient interFace, object clientReference, out object systemReference, string endPoint, int port, DataProtocol dataprotocol, string displayName)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {
                ClientInstance clientInstance = new ClientInstance();
                clientInstance.Start(endPoint, port, dataprotocol, interFace, clientReference, displayName);

                systemReference = clientInstance;
            }
        }

        public void Cancel(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {
                ClientInstance clientInstance = systemReference as ClientInstance;
                clientInstance.Cancel();
            }
        }

        /// <summary>
        /// The ref overloads forward to the plain overload and then set the caller's variable to
        /// null, so it no longer refers to the instance.
        /// </summary>
        public void Cancel(ref object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {

                Cancel(systemReference);
                systemReference = null;
            }
        }

        public void Stop(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {
                var clientInstance = systemReference as ClientInstance;
                clientInstance.Stop();
            }
        }

        public void Stop(ref object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {

                Stop(systemReference);
                systemReference = null;
            }
        }

    }
}
