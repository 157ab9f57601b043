/*
 * Accepts inbound TCP connections and opens outbound ones, wrapping each socket in a
 * CynotorAsyncConnection whose DataRead, SendCompleted and Disconnected events this object
 * re-raises. Live connections are kept in a CynotorConnectionList. One lock object, optionally
 * supplied by the caller, is handed to the list and to every connection, so all of them serialize
 * on the same monitor. Listening keeps 20 SocketAsyncEventArgs accept slots in flight, and
 * OnSocketAccepted re-arms each one after it completes. Shutdown runs through StopAsync, which
 * asks the connections to end and later raises StopAsyncComplete when the last one is removed;
 * CynotorAsyncSocketAsyncResult turns that event into an IAsyncResult for BeginStop and EndStop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Cynotor.Sockets
{
    /// <summary>
    /// Adapts the StopAsync and StopAsyncComplete pair to the IAsyncResult pattern. The stop starts
    /// inside the constructor, so creating an instance is what begins shutdown.
    /// </summary>
    internal class CynotorAsyncSocketAsyncResult : IAsyncResult
    {
        private readonly Object _AsyncState;
        /// <summary>
        /// Created unsignaled in the constructor and set when the stop completes. End closes it, so
        /// End must be called once per instance.
        /// </summary>
        private ManualResetEvent _AsyncWaitHandle = null;
        private readonly AsyncCallback _AsyncCallback;
        
        /// <summary>
        /// Volatile because it is written on the thread that raises StopAsyncComplete and read by
        /// End and IsCompleted on the caller's thread.
        /// </summary>
        private volatile bool _AsyncCompleted;
        private volatile bool _AsyncCompletedSync;

        private CynotorAsyncSocket _socket;

        public Object AsyncState
        {
            get { return _AsyncState; }
        }
        public WaitHandle AsyncWaitHandle
        {
            get { return _AsyncWaitHandle; }
        }
        public Boolean CompletedSynchronously
        {
            get { return _AsyncCompletedSync; }
        }
        public Boolean IsCompleted
        {
            get { return _AsyncCompleted; }
        }

        /// <summary>
        /// The handler is attached before StopAsync runs, so a completion raised while the
        /// connections are being ended is not lost. When StopAsync returns true there were no
        /// connections, so the handle is set at once and CompletedSynchronously reports true. On
        /// that path the callback is not invoked, because only _socket_StopAsyncComplete calls it.
        /// </summary>
        public CynotorAsyncSocketAsyncResult(AsyncCallback callback, Object State, bool bForceEndConnections, CynotorAsyncSocket socket)
        {
            _socket = socket;

            _AsyncState = State;            
            _AsyncCallback = callback;

            _AsyncCompleted = false;

            _socket.StopAsyncComplete += new EventHandler<EventArgs>(_socket_StopAsyncComplete);
            _AsyncWaitHandle = new ManualResetEvent(false);

            _AsyncCompletedSync = _socket.StopAsync(bForceEndConnections);
            if (_AsyncCompletedSync == true)
            {
                _AsyncWaitHandle.Set();
                _AsyncCompleted = true;                
            }
        }

        /// <summary>
        /// Blocks until the stop has finished unless it already completed, then releases the wait
        /// handle.
        /// </summary>
        public void End()
        {
            if (_AsyncCompleted == false)            
            {
                if (_AsyncCompletedSync == false)
                {
                    _AsyncWaitHandle.WaitOne();
                }                
            }

            _AsyncWaitHandle.Close();
        }

        /// <summary>
        /// The completed flag is set before the handle is signalled, so a caller woken from WaitOne
        /// already sees IsCompleted as true. The callback runs on the thread that raised the event,
        /// which holds the shared lock at that moment.
        /// </summary>
        private void _socket_StopAsyncComplete(object sender, EventArgs e)
        {
            _AsyncCompleted = true;
            _AsyncWaitHandle.Set();
            if (_AsyncCallback != null)
            {
                _AsyncCallback(this);
            }
        }
    }

    public class CynotorAsyncSocket : IDisposable
    {
        /// <summary>
        /// Outbound connections raise these with the connection as sender, inbound ones with this
        /// socket as sender. The connection itself is always reachable through UsedConnection.
        /// </summary>
        public event EventHandler<CynotorAsyncEventArgs> Disconnected = null;
        public event EventHandler<CynotorAsyncEventArgs> DataRead = null;
        public event EventHandler<CynotorAsyncEventArgs> SendCompleted = null;
        public event EventHandler<CynotorAsyncEventArgs> ConnectResult = null;
        
        /// <summary>
        /// Raised inside the shared lock, with null event args, when a stop is in progress and the
        /// connection list has just become empty.
        /// </summary>
        public event EventHandler<EventArgs> StopAsyncComplete = null;

        public event EventHandler<CynotorAsyncEventArgs> Accepted = null;
        /// <summary>
        /// Raised for an accept failure other than a reset or an abort; the handler sets
        /// RestartRequest to keep that accept slot listening.
        /// </summary>
        public event EventHandler<CynotorAsyncListenArgs> ListenStopped = null;

        private Socket listenSocket;
        /// <summary>
        /// Shared by all accept slots: any successful accept resets it to true, and it is cleared
        /// after one retry of an unexpected error when no ListenStopped handler is attached.
        /// </summary>
        private bool bListenRetry;

        private IPEndPoint localEndPoint;
        /// <summary>
        /// Set by Dispose under the lock; once it is true, newly accepted sockets are closed
        /// instead of wrapped.
        /// </summary>
        private bool bIsShutdown;
        private CynotorConnectionList connections;
        private int watchdogTimeout;
        private AsyncProtocol protocol;

        private bool bDisposed;

        private bool bDisableWatchdogInDebug;

        private object _globalLock = new object();

        /// <summary>
        /// Outbound connections whose ConnectResult has not arrived yet, kept so Dispose can
        /// dispose them; each key is also its own value.
        /// </summary>
        private Dictionary<CynotorAsyncConnection, CynotorAsyncConnection> _outstandingConnectAttempts = new Dictionary<CynotorAsyncConnection, CynotorAsyncConnection>();

        /// <summary>
        /// Set by StopAsync only when connections remain, and never reset in this class. The
        /// Disconnected handlers check it to decide whether emptying the list finishes the stop.
        /// </summary>
        private bool _bIsStopping;

        /// <summary>
        /// Defaults to the CynotorAsync protocol, a 10000 watchdog timeout, a private lock and the
        /// watchdog left enabled in debug.
        /// </summary>
        public CynotorAsyncSocket() : 
            this(AsyncProtocol.CynotorAsync, 10000, null, false)
        {            
        }

        public CynotorAsyncSocket(AsyncProtocol protocol) :
            this(protocol, 10000, null, false)
        {
        }

        public CynotorAsyncSocket(AsyncProtocol protocol, object GlobalLock) :
            this(protocol, 10000, GlobalLock, false)
        {
        }

        /// <summary>
        /// The lock passed here becomes the monitor for the connection list and for every
        /// connection created later; passing null gives this socket its own.
        /// </summary>
        public CynotorAsyncSocket(AsyncProtocol protocolType, int iWatchdogTimeout, object GlobalLock, bool bDisableWatchdogInDebugMode)
        {
            bDisposed = false;
            _bIsStopping = false;

            protocol = protocolType;
            watchdogTimeout = iWatchdogTimeout;
            bDisableWatchdogInDebug = bDisableWatchdogInDebugMode;

            bIsShutdown = false;

            if (GlobalLock == null)
            {
                _globalLock = new object();
            }
            else
            {
                _globalLock = GlobalLock;
            }
            connections = new CynotorConnectionList(_globalLock);            
        }

        ~CynotorAsyncSocket()
        {
            Dispose(false);            
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by bDisposed, so it runs only once. Shutdown is flagged before listening stops,
        /// so accept completions racing with Dispose close their sockets. The events are cleared
        /// before connections are disposed, so no subscriber is called during teardown. Pending
        /// connect attempts are then disposed under the lock, and finally the live connections
        /// through the list.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposed == true)
            {
                return;
            }

            bDisposed = true;

            if (bDisposing)
            {                
            }

            lock (_globalLock)
            {
                bIsShutdown = true;   
            }

            ListenStopped = null;
            StopListening();

            ConnectResult = null;
            DataRead = null;
            Disconnected = null;
            Accepted = null;
            ListenStopped = null;
            StopAsyncComplete = null;

            lock (_globalLock)
            {
                foreach (KeyValuePair<CynotorAsyncConnection, CynotorAsyncConnection> pair in _outstandingConnectAttempts)
                {
                    pair.Value.Dispose();
                }

                _outstandingConnectAttempts.Clear();
            }            

            connections.Dispose();            
        }

        /// <summary>
        /// Listens on every local IPv4 address at Port. Socket failures come back as the
        /// SocketErrorCode rather than as an exception; after Dispose the result is Disconnecting
        /// and nothing is opened.
        /// </summary>
        public SocketError StartListening(UInt16 Port)
        {
            if (bDisposed == true)
            {
                return SocketError.Disconnecting;
            }

            SocketError errorResult = SocketError.Success;
            try
            {
                localEndPoint = new IPEndPoint(IPAddress.Any, Port);                
                privateStartListening();
            }
            catch (SocketException ex)
            {
                errorResult = ex.SocketErrorCode;
            }

            return errorResult;
        }

        /// <summary>
        /// Works like the port overload but binds to the given endpoint, whose address family also
        /// sets the socket's family.
        /// </summary>
        public SocketError StartListening(IPEndPoint localEndPoint)
        {
            if (bDisposed == true)
            {
                return SocketError.Disconnecting;
            }

            SocketError errorResult = SocketError.Success;
            try
            {
                this.localEndPoint = localEndPoint;
                privateStartListening();
            }
            catch (SocketException ex)
            {
                errorResult = ex.SocketErrorCode;
            }

            return errorResult;
        }

        /// <summary>
        /// Closing the listen socket ends its pending accepts. Clearing the field makes
        /// StartAccepting dispose any slot that tries to re-arm.
        /// </summary>
        public void StopListening()
        {
            lock (_globalLock)
            {
                if (listenSocket != null)
                {
                    listenSocket.Close();
                    listenSocket = null;
                }
            }
        }

        public bool StopAsync()
        {
            return StopAsync(true);
        }

        /// <summary>
        /// Returns true when no connection was open, meaning the stop is already complete and
        /// StopAsyncComplete will not be raised. Otherwise it sets _bIsStopping and returns false,
        /// and the Disconnected handler that removes the last connection signals completion later.
        /// bForceEndConnections selects EndConnection instead of CloseConnection for every
        /// connection.
        /// </summary>
        public bool StopAsync(bool bForceEndConnections)
        {
            StopListening();

            int iCount;
            lock (_globalLock)
            {
                iCount = connections.Count;
                if (iCount != 0)
                {
                    _bIsStopping = true;
                }
            }

            if (iCount == 0)
            {
                return true;
            }

            if (bForceEndConnections)
            {
                connections.EndAllConnections();
            }
            else
            {
                connections.CloseAllConnections();
            }

            
            return false;
        }

        /// <summary>
        /// yourReference is exposed as AsyncState, and the stop is already under way when this
        /// returns.
        /// </summary>
        public IAsyncResult BeginStop(AsyncCallback pAsyncCallback, Object yourReference, bool bForceEndConnections)
        {            
            return new CynotorAsyncSocketAsyncResult(pAsyncCallback, yourReference, bForceEndConnections, this);
        }

        /// <summary>
        /// asyncResult must be the object returned by BeginStop. Waits for the stop and then
        /// disposes this socket, so the instance cannot be reused afterwards.
        /// </summary>
        public void EndStop(IAsyncResult asyncResult)
        {            
            CynotorAsyncSocketAsyncResult res = asyncResult as CynotorAsyncSocketAsyncResult;
            res.End();

            Dispose();            
        }

        /// <summary>
        /// Synchronous forced stop: blocks until the connection list has emptied, then disposes.
        /// </summary>
        public void Stop()
        {
            EndStop(BeginStop(null, null, true));
        }

        public object GetLockObject
        {
            get
            {
                return _globalLock;
            }
        }

        public static IPEndPoint Resolve(string sServerIpOrName, int iPort)
        {
            IPAddress ipAddress = null;
            if (IPAddress.TryParse(sServerIpOrName, out ipAddress) == true)
            {
                return new IPEndPoint(ipAddress, iPort);
            }
            
            try
            {
                IPHostEntry IPHost = Dns.GetHostEntry(sServerIpOrName);
                foreach (IPAddress ip in IPHost.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return new IPEndPoint(ip, iPort);                        
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Uses a 10000 watchdog timeout and no user object.
        /// </summary>
        public void Connect(IPEndPoint remoteEndPoint)
        {
            Connect(remoteEndPoint, 10000);
        }

        public void Connect(IPEndPoint remoteEndPoint, int iWatchdogTimeout)
        {
            Connect(remoteEndPoint, iWatchdogTimeout, null);
        }

        public void Connect(IPEndPoint remoteEndPoint, Object UserObject)
        {
            Connect(remoteEndPoint, 10000, UserObject);            
        }

        /// <summary>
        /// Returns silently after Dispose, with no ConnectResult. The attempt is registered before
        /// Connect is called, so a result raised during that call still finds it in
        /// _outstandingConnectAttempts. UserObject travels on the connection as yourReference.
        /// </summary>
        public void Connect(IPEndPoint remoteEndPoint, int iWatchdogTimeout, Object UserObject)
        {
            if (bDisposed == true)
            {
                return;
            }

            CynotorAsyncConnection connection = new CynotorAsyncConnection(protocol, _globalLock, bDisableWatchdogInDebug);

            connection.Disconnected += new EventHandler<CynotorAsyncEventArgs>(outbConnection_Disconnected);
            connection.ConnectResult += new EventHandler<CynotorAsyncEventArgs>(outbConnection_ConnectResult);
            connection.SendCompleted += new EventHandler<CynotorAsyncEventArgs>(outbConnection_SendCompleted);
            connection.DataRead += new EventHandler<CynotorAsyncEventArgs>(outbConnection_DataRead);

            connection.yourReference = UserObject;

            lock(_globalLock)
            {
                _outstandingConnectAttempts[connection] = connection;
            }

            connection.Connect(remoteEndPoint, iWatchdogTimeout);            
        }

        #region Event Handlers

        private void outbConnection_DataRead(object sender, CynotorAsyncEventArgs e)
        {
            if (DataRead != null)
            {
                DataRead(sender, e);
            }
        }

        private void outbConnection_SendCompleted(object sender, CynotorAsyncEventArgs e)
        {
            if (SendCompleted != null)
            {
                SendCompleted(sender, e);
            }
        }

        /// <summary>
        /// The attempt leaves the pending table first. If this socket was disposed meanwhile, the
        /// connection is disposed without raising ConnectResult. On success it joins the list
        /// before subscribers hear of it. On failure the handlers are detached, ConnectResult is
        /// raised and only then is the connection disposed, so subscribers still see a live object.
        /// </summary>
        private void outbConnection_ConnectResult(object sender, CynotorAsyncEventArgs e)
        {
            lock (_globalLock)
            {
                if (e.UsedConnection != null)
                {
                    if (_outstandingConnectAttempts.ContainsKey(e.UsedConnection) == true)
                    {
                        _outstandingConnectAttempts.Remove(e.UsedConnection);
                    }                
                }
            }

            if (bDisposed == true)
            {
               if (e.UsedConnection != null)
               {
                  e.UsedConnection.Dispose();
               }
            }
            else if (e.Connected == true)
            {
                connections.AddConnection(e.UsedConnection);

                if (ConnectResult != null)
                {
                    ConnectResult(sender, e);
                }            
            }
            else
            {
                e.UsedConnection.Disconnected -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_Disconnected);
                e.UsedConnection.ConnectResult -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_ConnectResult);
                e.UsedConnection.SendCompleted -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_SendCompleted);
                e.UsedConnection.DataRead -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_DataRead);

                if (ConnectResult != null)
                {
                    ConnectResult(sender, e);
                }            

                e.UsedConnection.Dispose();            
            }
        }

        /// <summary>
        /// RemoveConnection reports whether the list is now empty. Subscribers are notified before
        /// the stop check, and the connection is detached and disposed only after both.
        /// </summary>
        private void outbConnection_Disconnected(object sender, CynotorAsyncEventArgs e)
        {            
            bool bConnectionsEmpty = connections.RemoveConnection(e.UsedConnection);
            
            if (Disconnected != null)
            {
                Disconnected(sender, e);
            }

            lock (_globalLock)
            {
                if ((_bIsStopping == true) && (bConnectionsEmpty == true))
                {
                   if (StopAsyncComplete != null)
                   {
                      StopAsyncComplete(this, null);
                   }
                }
            }

            e.UsedConnection.Disconnected -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_Disconnected);
            e.UsedConnection.ConnectResult -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_ConnectResult);
            e.UsedConnection.SendCompleted -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_SendCompleted);
            e.UsedConnection.DataRead -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_DataRead);
            e.UsedConnection.Dispose();            
        }
        #endregion

        #region Listen code

        /// <summary>
        /// Clears the shutdown flag so that accepts are wrapped again after a new StartListening. A
        /// linger of zero seconds makes Close abortive rather than graceful. The listen backlog is
        /// 100. Twenty accept slots are started, and each one owns its SocketAsyncEventArgs until
        /// that is disposed.
        /// </summary>
        private void privateStartListening()
        {
            bIsShutdown = false;
            bListenRetry = true;

            listenSocket = new Socket(localEndPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            listenSocket.Bind(localEndPoint);
            listenSocket.LingerState = new LingerOption(true, 0);
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

            listenSocket.NoDelay = true;
            listenSocket.Listen(100);

            for (int i = 0; i < 20; i++)
            {
                SocketAsyncEventArgs eventArg = new SocketAsyncEventArgs();
                eventArg.Completed += new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                StartAccepting(eventArg);
            }            
        }

        /// <summary>
        /// Runs under the lock so it cannot race StopListening. If the listen socket is gone, the
        /// slot closes any socket it holds and disposes itself. AcceptSocket is cleared so
        /// AcceptAsync accepts into a fresh socket. When AcceptAsync finishes synchronously it
        /// returns false and Completed is not raised, so the handler is called directly; the
        /// monitor is reentrant, so that nested call can lock again.
        /// </summary>
        private void StartAccepting(SocketAsyncEventArgs e)
        {
            lock (_globalLock)
            {
                if (listenSocket == null)
                {
                    if (e.AcceptSocket != null)
                    {
                        e.AcceptSocket.Close();
                    }

                    e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                    e.Dispose();

                    return;
                }

                e.AcceptSocket = null;
                if (listenSocket.AcceptAsync(e) == false)
                {
                    OnSocketAccepted(this, e);
                }                              
            }            
        }        

        /// <summary>
        /// Completion handler for one accept slot. Every branch except a ListenStopped subscriber
        /// declining the restart either re-arms the slot through StartAccepting, or closes its
        /// socket, detaches the handler and disposes it.
        /// </summary>
        private void OnSocketAccepted(object sender, SocketAsyncEventArgs e)
        {
            switch (e.SocketError)
            {
                case SocketError.Success:                  
                    bListenRetry = true;
                    lock (_globalLock)
                    {
                        if (bIsShutdown == false)
                        {
                           // The connection shares the lock and the socket-wide watchdog timeout.
                           // Accepted fires before Start and AddConnection, so subscribers can
                           // attach handlers before the connection is started.
                           CynotorAsyncConnection connection = new CynotorAsyncConnection(protocol, _globalLock, watchdogTimeout, e.AcceptSocket, bDisableWatchdogInDebug);

                           connection.DataRead += new EventHandler<CynotorAsyncEventArgs>(connection_DataRead);
                           connection.Disconnected += new EventHandler<CynotorAsyncEventArgs>(connection_Disconnected);
                           connection.SendCompleted += new EventHandler<CynotorAsyncEventArgs>(connection_SendCompleted);

                           if (Accepted != null)
                           {
                              CynotorAsyncEventArgs args = new CynotorAsyncEventArgs(connection);
                              Accepted(this, args);
                           }
                           
                           // Pump in pipeworks
                           connection.Start();
                           connections.AddConnection(connection);

                           // And fire another async listen on the socket
                           StartAccepting(e);                           
                        }
                        else
                        {                          
                           if (e.AcceptSocket != null)
                           {
                              e.AcceptSocket.Close();
                           }

                           e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                           e.Dispose();
                        }                        
                    }

                    break;
                // The peer reset the connection before the accept completed, so the slot is simply
                // re-armed unless shutting down.
                case SocketError.ConnectionReset:
                    // treat like nothing ever happened
                    lock (_globalLock)
                    {
                        if (bIsShutdown == false)
                        {                                                    
                            StartAccepting(e);
                        }
                        else
                        {                                                      
                           if (e.AcceptSocket != null)
                           {
                              e.AcceptSocket.Close();
                           }

                           e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                           e.Dispose();
                        }
                    }

                    break;

                // These errors follow the listen socket being closed, so the slot is disposed and
                // not re-armed.
                case SocketError.OperationAborted:
                case SocketError.NotSocket:
                    {
                        lock (_globalLock)
                        {
                           if (e.AcceptSocket != null)
                           {
                              e.AcceptSocket.Close();
                           }

                           e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                           e.Dispose();

                           // Error is because we aborted, just return
                           return;
                        }
                    }

                // With a ListenStopped subscriber, the slot is re-armed only if the handler sets
                // RestartRequest; without one, the slot retries once. For example, take two
                // failures in a row with no successful accept between them: the first re-arms and
                // clears bListenRetry, and the second closes and disposes its slot.
                default:
                    {
                        lock (_globalLock)
                        {
                            if (bIsShutdown == false)
                            {
                                if (ListenStopped != null)
                                {                                    
                                    CynotorAsyncListenArgs args = new CynotorAsyncListenArgs(localEndPoint, e.SocketError);
                                    ListenStopped(this, args);

                                    if (args.RestartRequest == true)
                                    {
                                        // Keep on listening
                                        StartAccepting(e);
                                    }
                                }
                                else
                                {
                                    if (bListenRetry == true)
                                    {
                                        StartAccepting(e);
                                        bListenRetry = false;
                                    }
                                    else
                                    {
                                        if (e.AcceptSocket != null)
                                        {
                                            e.AcceptSocket.Close();
                                        }

                                        e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                                        e.Dispose();
                                    }
                                }                                
                            }
                            else
                            {                                                       
                               if (e.AcceptSocket != null)
                               {
                                  e.AcceptSocket.Close();
                               }

                               e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                               e.Dispose();
                            }
                        }

                        break;
                    }                                                                                   
            }            
        }

        private void connection_SendCompleted(object sender, CynotorAsyncEventArgs e)
        {
            if (SendCompleted != null)
            {
                SendCompleted(this, e);
            }
        }       

        /// <summary>
        /// Unlike the outbound handler, this raises Disconnected with this socket as sender, and it
        /// disposes the connection before removing it from the list. An empty list during a stop
        /// raises StopAsyncComplete.
        /// </summary>
        private void connection_Disconnected(object sender, CynotorAsyncEventArgs e)
        {
            if (Disconnected != null)
            {
               Disconnected(this, e);
            }

            e.UsedConnection.DataRead -= new EventHandler<CynotorAsyncEventArgs>(connection_DataRead);
            e.UsedConnection.Disconnected -= new EventHandler<CynotorAsyncEventArgs>(connection_Disconnected);
            e.UsedConnection.SendCompleted -= new EventHandler<CynotorAsyncEventArgs>(connection_SendCompleted);
            e.UsedConnection.Dispose();

            if (connections.RemoveConnection(e.UsedConnection) == true)
            {
               lock (_globalLock)
               {
                   if (_bIsStopping == true)
                   {
                        if (StopAsyncComplete != null)
                        {
                            StopAsyncComplete(this, null);
                        }
                   }
               }
            }
        }

        private void connection_DataRead(object sender, CynotorAsyncEventArgs e)
        {
            if (DataRead != null)
            {
                DataRead(this, e);
            }
        }
        #endregion
    }
}
