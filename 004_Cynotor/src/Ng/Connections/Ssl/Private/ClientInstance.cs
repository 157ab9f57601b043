/*
 * Opens one outgoing TCP connection, secures it with TLS, and hands the authenticated stream to
 * the application as a ConnectionInstance. Start resolves the endpoint and begins an asynchronous
 * connect with pooled SocketAsyncEventArgs. connectEventArg_Completed then calls
 * AuthenticateClient, whose asynchronous handshake ends in AuthenticateClientCallback. The IClient
 * reference also serves as the cancel flag: Cancel sets it to null, after which Canceled is true
 * and no further Success or Failed calls reach the application. A failure at any stage is reported
 * through IClient.Failed, and once the SslStream exists it is closed as well.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Ssl.Private
{
    internal class ClientInstance
    {
        /// <summary>
        /// Application callback; null means cancelled (see Canceled).
        /// </summary>
        private IClient _ItfClient;
        private object _ClientReference;
        private EndPoint _EndPoint;
        private DataProtocol _DataProtocol;
        private SocketAsyncEventArgs _ConnectEventArg;
        private bool _AllowUntrustedServerCertificate;
        private SslStream _SslStream;
        private Socket _ConnectedSocket;
        /// <summary>
        /// When null or empty, the handshake offers no client certificate.
        /// </summary>
        private String _ClientCertificateName;
        private String _DisplayName;

        public void Start(IClient interfaceClient, object clientReference, string endpoint, int port, DataProtocol dataProtocol, bool allowUntrustedServerCertificate, String displayName, String useClientCertificateWithName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
            {
                IPAddress ipAddress = null;
                // A literal IP address gives an IPEndPoint; anything else is treated as a host
                // name and goes into a DnsEndPoint, which the connect resolves.
                if (IPAddress.TryParse(endpoint, out ipAddress))
                {
                    _EndPoint = new IPEndPoint(ipAddress, port);
                }
                else
                {
                    _EndPoint = new DnsEndPoint(endpoint, port);
                }

                cynotor.ng.logtrace.FwTrace(Activity.SslClient, "IpEndpoint selected = {0}", _EndPoint.ToString());
                // The original string is also the TLS target host passed to
                // BeginAuthenticateAsClient, so the server certificate is checked against this
                // name.
                RemoteAddress = endpoint;
                _ItfClient = interfaceClient;
                _ClientReference = clientReference;
                _DataProtocol = dataProtocol;
                _AllowUntrustedServerCertificate = allowUntrustedServerCertificate;
                _ClientCertificateName = useClientCertificateWithName;
                _DisplayName = displayName;

                // The pooled args are wired to connectEventArg_Completed, and that handler gives
                // them back to the pool.
                _ConnectEventArg = SocketAsyncEventArgsPool.Instance.Pop(this, Activity.TcpClient, connectEventArg_Completed);
                _ConnectEventArg.RemoteEndPoint = _EndPoint;
                cynotor.ng.logtrace.FwTrace(Activity.SslClient, "ConnectEventArg Endpoint = {0}", _ConnectEventArg.RemoteEndPoint);
                // ConnectAsync returns false when the connect finished synchronously, and the
                // Completed event is then not raised. In that case the handler is run here
                // instead, on a pool thread and under the shared synchronization lock.
                if (!Socket.ConnectAsync(SocketType.Stream, ProtocolType.Tcp, _ConnectEventArg))
                {
                    cynotor.ng.threadpool.StartThread(String.Empty, () =>
                    {
                        lock (cynotor.ng.synchronization)
                            lock (cynotor.ng.synchronization)
                                connectEventArg_Completed(this, _ConnectEventArg);
                    });
                }
            }
        }

        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
            {
                // Nulling the callback is the cancel signal read by Canceled, NotifyFailed and
                // AuthenticateClientCallback.
                _ItfClient = null;
                try
                {
                    // Any exception from aborting the pending connect is ignored. The completion
                    // handler still runs, and because Canceled is true it shuts down a socket that
                    // connected anyway.
                    Socket.CancelConnectAsync(_ConnectEventArg);
                }
                catch { }
            }
        }

        private void connectEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpClient, "SocketError", e.SocketError);
                if (!Canceled)
                {
                    if (e.SocketError == SocketError.Success)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.SslClient, "Socket ok ConnectEventArg Operation={0}", _ConnectEventArg.LastOperation);
                        // SocketError.Success combined with a socket that does not report itself
                        // connected is still treated as a failure.
                        if (e.ConnectSocket.Connected)
                        {
                            _ConnectedSocket = e.ConnectSocket;
                            AuthenticateClient();
                        }
                        else
                        {
                            _ItfClient.Failed(this, _ClientReference, "The socket is not connected");
                        }
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.SslClient, "Socket error ConnectEventArg Operation={0}", _ConnectEventArg.LastOperation);
                        _ItfClient.Failed(this, _ClientReference, e.SocketError.ToString());
                    }
                }
                else
                {
                    // Normal operation during client termination, just dispose all
                    if (e.ConnectSocket != null && e.ConnectSocket.Connected)
                    {
                        e.ConnectSocket.Shutdown(SocketShutdown.Both);
                    }
                }

                // Runs on every path to return the args to the pool; Clear then drops this
                // instance's references to them and to the endpoint.
                SocketAsyncEventArgsPool.Instance.Push(_ConnectEventArg);

                Clear();
            }    
        }

        /// <summary>
        /// Wraps the connected socket in an SslStream and starts the client handshake. The
        /// NetworkStream owns the socket and the SslStream does not leave it open, so CloseStream
        /// also closes the socket. Exceptions thrown while starting the handshake are caught here,
        /// while failures during the handshake surface in AuthenticateClientCallback.
        /// </summary>
        private void AuthenticateClient()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
            {
                // Assign the sslstream
                _SslStream = new SslStream(new NetworkStream(_ConnectedSocket, true), false, ValidateServerCertificate);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SslConnection, "Endpoint", _ConnectedSocket.RemoteEndPoint);

                try
                {
                    if (String.IsNullOrEmpty(_ClientCertificateName))
                    {
                        _SslStream.BeginAuthenticateAsClient(RemoteAddress, new AsyncCallback(AuthenticateClientCallback), this);
                    }
                    else
                    {
                        // The stores are enumerated again for each lookup. An unknown name ends
                        // the attempt before BeginAuthenticateAsClient is called.
                        X509Certificate2 certificate = CertificateStore.FindByName(_ClientCertificateName);
                        if (certificate == null)
                        {
                            string exception = string.Format("Could not find certificate:{0} in my certificate store", _ClientCertificateName);

                            cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate server:{0} AuthenticationException:{1}", _ConnectedSocket.RemoteEndPoint, exception);
                            NotifyFailed(exception);

                            CloseStream();
                            return;
                        }

                        X509Certificate2Collection collection = new X509Certificate2Collection();
                        collection.Add(certificate);

                        // SslProtocols.None leaves the protocol choice to the operating system
                        // defaults, and true turns on revocation checking for the server
                        // certificate.
                        _SslStream.BeginAuthenticateAsClient(RemoteAddress, collection, SslProtocols.None,
                            true,
                            new AsyncCallback(AuthenticateClientCallback), this);
                    }
                }
                catch (AuthenticationException ex)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate server:{0} AuthenticationException:{1}", _ConnectedSocket.RemoteEndPoint, ex.Message);
                    NotifyFailed(ex.Message);

                    CloseStream();
                }
                catch (IOException ex)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate server:{0} IOException:{1}", _ConnectedSocket.RemoteEndPoint, ex.Message);
                    NotifyFailed(ex.Message);

                    CloseStream();
                }
                catch (Exception ex)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate server:{0} Exception:{1}", _ConnectedSocket.RemoteEndPoint, ex.Message);
                    NotifyFailed(ex.Message);

                    CloseStream();
                }
            }
        }

        /// <summary>
        /// Completes the handshake. EndAuthenticateAsClient rethrows any handshake failure into the
        /// catch blocks below, including a server certificate refused by ValidateServerCertificate.
        /// If Cancel ran in the meantime, a successful handshake is not handed on.
        /// </summary>
        private void AuthenticateClientCallback(IAsyncResult result)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
                {
                    try
                    {
                        _SslStream.EndAuthenticateAsClient(result);
                        if (_ItfClient != null)
                        {
                            ConnectionInstance connectionInstance = new ConnectionInstance(_DataProtocol, _ConnectedSocket, _SslStream, false, _DisplayName, _ClientCertificateName);
                            IConnection itfConnection;
                            object connectionReference = null;

                            // The application returns its connection interface through
                            // itfConnection and may set connectionReference, which is then passed
                            // to ConnectionInstance.Start.
                            _ItfClient.Success(this, _ClientReference, connectionInstance, out itfConnection, ref connectionReference);
                            // A null interface leaves nothing to receive the data, so the stream
                            // and its socket are closed.
                            if (itfConnection == null)
                            {
                                connectionInstance = null;
                                cynotor.ng.guard.SendMailToProgrammer("Connection interface offered to application but connection interface not set client:{0}", _ConnectedSocket.RemoteEndPoint);
                                CloseStream();
                            }
                            else
                            {
                                connectionInstance.Start(itfConnection, connectionReference);
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0}, IOException:{1}", _ConnectedSocket.RemoteEndPoint, ex.Message);
                        NotifyFailed(ex.Message);

                        CloseStream();
                    }
                    catch (AuthenticationException ex)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0}, AuthenticationException:{1}", _ConnectedSocket.RemoteEndPoint, ex.Message);
                        NotifyFailed(ex.Message);
                    
                        CloseStream();
                    }
                    catch (Exception ex)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0}, Exception:{1}", _ConnectedSocket.RemoteEndPoint, ex.Message);
                        NotifyFailed(ex.Message);

                        CloseStream();
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a certificate that has no policy errors. With any error, such as a name
        /// mismatch, an untrusted chain or no certificate, it is accepted only when
        /// allowUntrustedServerCertificate was true in Start.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            if (_AllowUntrustedServerCertificate)
                return true;
    
            return false;
        }

        /// <summary>
        /// Closing the SslStream also closes the NetworkStream and the socket that stream owns.
        /// Nulling the field makes repeated calls do nothing.
        /// </summary>
        private void CloseStream()
        {
            if (_SslStream != null)
            {
                _SslStream.Close();
                _SslStream = null;
            }
        }

        private void NotifyFailed(string reason)
        {
            if (_ItfClient != null)
            {
                _ItfClient.Failed(this, _ClientReference, reason);
            }
        }

        private bool Canceled
        {
            get { return _ItfClient == null; }
        }

        private string RemoteAddress { get; set; }

        /// <summary>
        /// Only the endpoint and the pooled args are released; the socket and stream stay
        /// referenced for the established connection.
        /// </summary>
        private void Clear()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
            {
                _EndPoint = null;
                _ConnectEventArg = null;
            }
        }
    }
}
