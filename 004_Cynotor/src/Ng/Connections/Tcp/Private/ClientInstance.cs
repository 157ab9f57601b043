/*
 * Runs one asynchronous outgoing TCP connect and reports its outcome to an IClient. The public
 * Start turns host text into an endpoint. The private Start stores the caller's data and issues
 * the connect with pooled SocketAsyncEventArgs. _connectEventArg_Completed handles the result: on
 * success it wraps the socket in a ConnectionInstance and calls Success, and otherwise it calls
 * Failed. Cancel and Stop null _itfClient, which Canceled tests, so a late completion discards its
 * socket instead of reporting it.
 */
using System.Net.Sockets;
using System.Net;

namespace Cynotor.Ng.Connections.Tcp.Private
{
    public class ClientInstance
    {

        EndPoint _endPoint;
        IClient _itfClient;
        object _ClientReference;
        DataProtocol _DataProtocol;

        SocketAsyncEventArgs _connectEventArg;

        string _DisplayName;

        public void Start(string endPoint, int port, DataProtocol dataprotocol, IClient itfClient, object ClientReference, string displayName)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {
                EndPoint ep = null;

                // Keeping old habit to use DNS names so cannot just try to convert IP addresses directly,
                // as we would here with no DNS serv resolver. So we need to test if name is given in 
                // dotted decimal notation already.

                IPAddress ipAddress = null;

                if (IPAddress.TryParse(endPoint, out ipAddress))
                {
                    ep = new IPEndPoint(ipAddress, port);
                }
                else
                {
                    ep = new DnsEndPoint(endPoint, port);
                }

                Start(ep, dataprotocol, itfClient, ClientReference, displayName);
            }
        }

        private void Start(EndPoint endPoint, DataProtocol dataprotocol, IClient itfClient, object ClientReference, string displayName)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {
                _endPoint = endPoint;
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.TcpClient, "IpEndpoint selected = {0}", _endPoint.ToString());

                _itfClient = itfClient;
                _ClientReference = ClientReference;
                _DataProtocol = dataprotocol;
                _DisplayName = displayName;

                // Pop is given _connectEventArg_Completed as the completion handler, and that
                // handler pushes the same args back to the pool when it finishes.
                _connectEventArg = SocketAsyncEventArgsPool.Instance.Pop(this, LogTrace.Activity.TcpClient, _connectEventArg_Completed);
                _connectEventArg.RemoteEndPoint = _endPoint;

                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.TcpClient, "ConnectEventArg Endpoint = {0}", _connectEventArg.RemoteEndPoint);

                // The static ConnectAsync returns false when it finished synchronously, and then
                // Completed is not raised. In that case the handler is run here on a pool thread
                // under the shared synchronization lock.
                if (!Socket.ConnectAsync(SocketType.Stream, ProtocolType.Tcp, _connectEventArg))
                {
                    cynotor.ng.threadpool.StartThread(string.Empty, () =>
                    {
                        lock (cynotor.ng.synchronization)
                        {
                            _connectEventArg_Completed(this, _connectEventArg);
                        }
                    });
                }

            }
        }

        /// <summary>
        /// Nulling _itfClient first makes Canceled true, so a completion that still arrives closes
        /// any connected socket and reports nothing. Exceptions from CancelConnectAsync are
        /// swallowed, so Cancel returns normally whether or not a connect is pending.
        /// </summary>
        public void Cancel()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {

                _itfClient = null;
                try
                {
                    Socket.CancelConnectAsync(_connectEventArg);
                }
                catch { }
            }
        }

        /// <summary>
        /// Shuts down and closes the socket held by the connect args. After the completion handler
        /// has run, Clear has set _connectEventArg to null and these calls do nothing, because the
        /// socket has already been handed to a ConnectionInstance.
        /// </summary>
        public void Stop()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {

                _itfClient = null;
                try
                {
                    _connectEventArg?.ConnectSocket?.Shutdown(SocketShutdown.Both);
                    _connectEventArg?.ConnectSocket?.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// True once Cancel, Stop or Clear has nulled _itfClient; that field doubles as the cancel
        /// flag.
        /// </summary>
        private bool Canceled
        {
            get { return _itfClient == null; }
        }

        private void _connectEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.TcpClient, "SocketError", e.SocketError);


                if (!Canceled)
                {

                    if (e.SocketError == SocketError.Success)
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.TcpClient, "Socket ok ConnectEventArg Operation={0}", _connectEventArg.LastOperation);

                        if (e.ConnectSocket.Connected)
                        {
                            ConnectionInstance ci = new ConnectionInstance(e.ConnectSocket, _DataProtocol, false, null, _DisplayName);

                            // Success can fill the connection's interface and client reference
                            // through the out and ref arguments. It can also cancel the
                            // connection, which is why ci.Canceled is checked next.
                            _itfClient.Success(this, _ClientReference, ci, out ci._iConnection, ref ci._ClientReference);

                            if (!ci.Canceled)
                            {
                                ci.Start();

                                if (ci._socket != null && ci._iConnection == null)
                                {
                                    // User of connection did not set any interface, we need to cancel it to release
                                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.TcpServer, "Interface not set on new connection, nobody is going to use it... cancel it");

                                    ci.Cancel();
                                }
                            }
                        }
                        else
                        {
                            _itfClient.Failed(this, _ClientReference, "The socket is not connected");
                        }

                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.TcpClient, "Socket error ConnectEventArg Operation={0}", _connectEventArg.LastOperation);
                        _itfClient.Failed(this, _ClientReference, e.SocketError.ToString());
                    }
                }
                else
                {
                    // A cancelled connect that still succeeded holds an open socket that nobody
                    // will receive, so it is closed here.
                    if (e.ConnectSocket != null && e.ConnectSocket.Connected)
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.TcpClient, "Socket closed because already cancelled");
                        e.ConnectSocket.Close();
                    }
                }

                // This runs on every path, so the args go back to the pool once per connect
                // whatever the outcome; Clear then resets the fields, which also makes Canceled
                // true.
                SocketAsyncEventArgsPool.Instance.Push(_connectEventArg);

                Clear();
            }

        }

        private void Clear()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.TcpClient, this))
            {
                _endPoint = null;
                _connectEventArg = null;
                _itfClient = null;
                _ClientReference = null;
            }
        }

    }
}
