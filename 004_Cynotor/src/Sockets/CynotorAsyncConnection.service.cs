/*
 * Wraps one TCP socket for asynchronous connect, send and receive in one of three framings: raw
 * bytes, a 4-byte big-endian length prefix, or that prefix plus a type byte. Outgoing links begin
 * with Connect, whose completion prepares the watchdog for CynotorAsync, raises ConnectResult and
 * arms the receive loop; the second constructor wraps an accepted socket. Received bytes go
 * straight to DataRead or through a parser whose Completed handler dispatches data and watchdog
 * frames. Sends borrow SocketAsyncEventArgs from a pool and return them on completion. A failed
 * receive, a framing error or a watchdog alarm is reported through Disconnected.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Cynotor.Sockets.Parsers;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Sockets
{
    public partial class CynotorAsyncConnection : IDisposable
    {


        /// <summary>
        /// Closing this socket is how receiving ends: a pending ReceiveAsync then completes with an
        /// error and runs the disconnect path.
        /// </summary>
        private Socket socket = null;
        private IPEndPoint localEndpoint = null;
        private IPEndPoint remoteEndpoint = null;
        private AsyncProtocol protocol = AsyncProtocol.RawTcp;
        /// <summary>
        /// This is the single receive buffer behind receiveArgs. One completion delivers at most
        /// receiveBufferSize (8192) bytes to the parser or DataRead.
        /// </summary>
        private byte[] rxBuf = new byte[receiveBufferSize];
        private const int receiveBufferSize = 8192;
        private object usrReference = null;
        private SocketAsyncEventArgs receiveArgs = null;
        /// <summary>
        /// Get can return null; the data send paths report that as IOPending without sending.
        /// </summary>
        private SocketEventArgPool sockArgPool = new SocketEventArgPool();
        /// <summary>
        /// Dispose sets all four events to null under _globalLock.
        /// </summary>
        public event EventHandler<CynotorAsyncEventArgs> Disconnected;
        public event EventHandler<CynotorAsyncEventArgs> DataRead;
        public event EventHandler<CynotorAsyncEventArgs> ConnectResult;
        public event EventHandler<CynotorAsyncEventArgs> SendCompleted;


        /// <summary>
        /// Only the parser matching the protocol is created; RawTcp uses neither.
        /// </summary>
        private CynotorProtocol parser = null;
        private OldCynotorProtocol oldparser = null;
        /// <summary>
        /// Caller-supplied lock held while events are raised, cleared and while receiving is
        /// re-armed. It must not be null, since lock on null throws.
        /// </summary>
        private object _globalLock = null;
        private Watchdog watchDog = null;

        private SocketAsyncEventArgs connectEventArg = null;
        private bool _bDisposed = false;
        /// <summary>
        /// When true, the watchdog timer never starts and a disable frame is sent instead.
        /// </summary>
        private bool _bWatchdogDisabledInDebug = false;

        /// <summary>
        /// remoteEndpoint is set by the accepting constructor or by Connect with a non-null
        /// endpoint. Before either, it is null and this throws.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1}", remoteEndpoint.Address, remoteEndpoint.Port);
        }



        #region Constructor / Destructor

        /// <summary>
        /// Builds an outgoing IPv4 TCP socket. Linger on with 0 seconds makes Close reset the link
        /// and drop unsent data. NoDelay turns off Nagle, so small frames such as the 5-byte
        /// watchdog frames go out at once. Only the raw mode gets KeepAlive here. The watchdog is
        /// created later, after the connect succeeds.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CynotorAsyncConnection(AsyncProtocol protocolType, object GlobalLock, bool bWatchdogDisableInDebug)
        {
            _bDisposed = false;
            _bWatchdogDisabledInDebug = bWatchdogDisableInDebug;
            protocol = protocolType;
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _globalLock = GlobalLock;

            socket.LingerState = new LingerOption(true, 0);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            socket.NoDelay = true;

            switch (protocol)
            {
                case AsyncProtocol.CynotorAsync:
                    parser = new CynotorProtocol();
                    parser.Completed += this.parser_Completed;
                    break;

                case AsyncProtocol.OldCynotorAsync:
                    oldparser = new OldCynotorProtocol();
                    oldparser.Completed += this.parser_Completed;
                    break;
                case AsyncProtocol.RawTcp:
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    break;
             }

        }


        /// <summary>
        /// Wraps an already connected socket. For CynotorAsync the watchdog is prepared before the
        /// parser exists and before Start arms receiving, so the first link test goes out at once;
        /// its response is parsed only once receiving starts. KeepAlive is not set for RawTcp on
        /// this path.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CynotorAsyncConnection(AsyncProtocol protocolType, object GlobalLock, int iWatchdogTimeout, Socket s, bool bWatchdogDisableInDebug)
        {
            _bDisposed = false;
            protocol = protocolType;
            _bWatchdogDisabledInDebug = bWatchdogDisableInDebug;
            socket = s;
            _globalLock = GlobalLock;

            // The endpoints are copied now, so the properties stay readable after the socket is
            // closed.
            localEndpoint = new IPEndPoint(((IPEndPoint)s.LocalEndPoint).Address, ((IPEndPoint)s.LocalEndPoint).Port);
            remoteEndpoint = new IPEndPoint(((IPEndPoint)s.RemoteEndPoint).Address, ((IPEndPoint)s.RemoteEndPoint).Port);


            socket.NoDelay = true;
            socket.LingerState = new LingerOption(true, 0);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            switch (protocol)
            {
                case AsyncProtocol.CynotorAsync:
                    PrepareWatchdogOperation(iWatchdogTimeout);
                    parser = new CynotorProtocol();
                    parser.Completed += this.parser_Completed;
                    break;

                case AsyncProtocol.OldCynotorAsync:
                    oldparser = new OldCynotorProtocol();
                    oldparser.Completed += this.parser_Completed;
                    break;
                case AsyncProtocol.RawTcp:
                    //no watchdog supported
                    break;
            }
        }



        ~CynotorAsyncConnection()
        {
            this.Dispose(false);
        }



        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }



        /// <summary>
        /// _bDisposed is set first so completion handlers that test it stop raising events. Events
        /// are then cleared under _globalLock, which lets a raise already inside that lock finish.
        /// Closing the socket afterwards completes the pending receive with an error, and no
        /// Disconnected is raised.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (_bDisposed)
                return;

            if (bDisposing)
            {

            }

            _bDisposed = true;

            lock (this._globalLock)
            {
                ConnectResult = null;
                DataRead = null;
                Disconnected = null;
                SendCompleted = null;
            }


            try
            {
                this.socket.Close();
            }
            catch (Exception)
            {
            }

            if (parser != null)
            {
                parser.Completed -= this.parser_Completed;
            }

            if (oldparser != null)
            {
                oldparser.Completed -= this.parser_Completed;
            }


            this.yourReference = null;
            StopWatchdog();
            this.sockArgPool.Dispose();
        }
        #endregion


        /// <summary>
        /// Half-closes: only the send side shuts, so the peer sees end of stream while this side
        /// keeps receiving. When the peer closes too, the receive completes with 0 bytes and the
        /// normal disconnect path runs. Every exception is swallowed.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                if (this.socket.Connected)
                {
                    this.socket.Shutdown(SocketShutdown.Send);
                }
            }
            catch (SocketException)
            { }
            catch (Exception)
            { }

        }

        /// <summary>
        /// Closes outright, which the zero-second linger turns into a reset. The pending receive
        /// then fails and receiveArgs_Completed raises Disconnected; this is how a watchdog alarm
        /// surfaces. Nothing happens if the socket already reports not connected.
        /// </summary>
        public void EndConnection()
        {
            try
            {
                if (this.socket.Connected)
                {
                    this.socket.Close();
                }
            }
            catch (SocketException)
            { }
            catch (Exception)
            { }
        }



        public object yourReference
        {
            get
            {
                return this.usrReference;
            }
            set
            {
                this.usrReference = value;
            }
        }

        /// <summary>
        /// Socket.Connected reflects the last I/O operation, so it can stay true after the peer has
        /// gone until a send or receive fails. Any exception reads as false.
        /// </summary>
        public bool Connected
        {
            get
            {
                {
                    try
                    {
                        if (this.socket == null)
                            return false;
                        else
                            return this.socket.Connected;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }


        public IPEndPoint RemoteEndPoint
        {
            get
            {
                try
                {
                    return this.remoteEndpoint;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }



        /// <summary>
        /// On an outgoing link localEndpoint is filled in only when a ConnectResult handler is
        /// subscribed at connect time; otherwise it stays null.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get
            {
                try
                {
                    return this.localEndpoint;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }



        public object GetLockObject
        {
            get { return _globalLock; }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal void Connect(IPEndPoint endPoint)
        {
            // Default watchdog timeout of 10000 ms. Only CynotorAsync uses it.
            Connect(endPoint, 10000);
        }

        /// <summary>
        /// The watchdog timeout rides boxed in UserToken to connectEventArg_Completed. A null
        /// endPoint does not throw: args marked AddressNotAvailable go straight to the completion
        /// handler, so ConnectResult still reports the failure and the socket is closed. A disposed
        /// connection does nothing and raises nothing.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal void Connect(IPEndPoint endPoint, int iWatchdogTimeout)
        {
            if (_bDisposed)
                return;

            if (endPoint == null)
            {
                this.connectEventArg = new SocketAsyncEventArgs();
                this.connectEventArg.SocketError = SocketError.AddressNotAvailable;
                this.connectEventArg.Completed += this.connectEventArg_Completed;
                this.connectEventArg_Completed(this, this.connectEventArg);
            }
            else
            {

                this.connectEventArg = new SocketAsyncEventArgs();
                this.connectEventArg.RemoteEndPoint = endPoint;
                this.connectEventArg.Completed += this.connectEventArg_Completed;
                this.connectEventArg.UserToken = iWatchdogTimeout;
                this.remoteEndpoint = new IPEndPoint(endPoint.Address, endPoint.Port);

                // False means ConnectAsync finished synchronously. Completed is then not raised,
                // so the handler is called here.
                if (!this.socket.ConnectAsync(this.connectEventArg))
                {
                    this.connectEventArg_Completed(this, this.connectEventArg);
                }
            }
        }


        private void connectEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            bool bDisposed;

            // Disposal is checked here and again inside each lock below, because Dispose can run
            // between the two checks.
            lock (_globalLock)
            {
                bDisposed = _bDisposed;
            }

            if (!bDisposed)
            {
                if (e.SocketError == SocketError.Success)
                {
                    lock (_globalLock)
                    {
                        if (!_bDisposed)
                        {

                            // The watchdog is prepared before ConnectResult, so its first link
                            // test has already gone out when handlers run.
                            switch (protocol)
                            {
                                case AsyncProtocol.RawTcp:
                                    //no watchdog supported
                                    break;

                                case AsyncProtocol.CynotorAsync:
                                    // Only CynotorAsync gets a watchdog here. OldCynotorAsync has
                                    // none on either constructor path.
                                    this.PrepareWatchdogOperation((int)e.UserToken);
                                    break;
                            }

                            if (this.ConnectResult != null)
                            {
                                CynotorAsyncEventArgs newe = new CynotorAsyncEventArgs(this);
                                localEndpoint = new IPEndPoint(((IPEndPoint)socket.LocalEndPoint).Address, ((IPEndPoint)socket.LocalEndPoint).Port);
                                newe.LastSocketError = SocketError.Success;
                                this.ConnectResult(this, newe);
                            }

                            // Receiving starts only after ConnectResult handlers return, still
                            // under _globalLock.
                            this.Start();

                        }
                    }
                }
                else
                {
                    lock (_globalLock)
                    {
                        if (!_bDisposed)
                        {

                            if (this.ConnectResult != null && !_bDisposed)
                            {
                                CynotorAsyncEventArgs newe = new CynotorAsyncEventArgs(this);
                                newe.LastSocketError = e.SocketError;
                                this.ConnectResult(this, newe);
                            }

                            // The socket is closed after a failed connect, so a later Connect on
                            // this object would use a closed socket.
                            this.socket.Close();
                        }
                    }
                }
            }


            // removes eventhandler
            e.Completed -= this.connectEventArg_Completed;

            // clear all reserved objects
            e.UserToken = null;
            e.RemoteEndPoint = null;
            e.AcceptSocket = null;

            // dispose eventarg object
            e.Dispose();

            this.connectEventArg = null; // mark as dead
        }


        #region Send Service


        /// <summary>
        /// Strings go out as UTF-8, so the size passed on is a byte count: "é" becomes 2 bytes.
        /// </summary>
        public SocketError Write(string sToSend)
        {
            byte[] b = Encoding.UTF8.GetBytes(sToSend);
            return Write(b, b.Length);
        }

        public SocketError Write(string sToSend, object objUserData)
        {
            byte[] b = Encoding.UTF8.GetBytes(sToSend);
            return Write(b, b.Length, objUserData);
        }

        public SocketError Write(byte[] buf, int iSize)
        {
            return this.Write(buf, iSize, null);
        }

        /// <summary>
        /// Returns only the immediate outcome: Success means the send was queued or completed. The
        /// final result reaches SendCompleted only when objUserData is not null. An unknown
        /// protocol value returns ProtocolType without sending.
        /// </summary>
        public SocketError Write(byte[] buf, int iSize, object objUserData)
        {
            switch (protocol)
            {
                case AsyncProtocol.CynotorAsync:
                    return SendCynotorAsync(buf, iSize, objUserData);

                case AsyncProtocol.OldCynotorAsync:
                    return SendOldCynotorAsync(buf, iSize, objUserData);

                case AsyncProtocol.RawTcp:
                    return SendRawTcp(buf, iSize, objUserData);

                default:
                    return SocketError.ProtocolType;
            }
        }
        

        private SocketError SendRawTcp(byte[] buf, int iSize, object objUserData)
        {
            System.Net.Sockets.SocketAsyncEventArgs socketEventArg = this.sockArgPool.Get();

            // IOPending here means no pooled args were available and nothing was sent.
            if (socketEventArg == null)
            {
                return SocketError.IOPending;
            }

            // Args that already carry a SendInfo keep it. Only args without one get a new SendInfo
            // and a reset SocketError.
            if (socketEventArg.UserToken == null)
            {
                socketEventArg.UserToken = new SendInfo(objUserData);
                socketEventArg.SocketError = SocketError.Success;
            }
            // The handler is attached for each send and removed in Send_Completed, so args reused
            // for a watchdog frame are not routed here.
            socketEventArg.Completed += this.Send_Completed;

            // Send_Completed sets BufferSize back to 0, so each send takes this branch and gets a
            // buffer of its own.
            if (((SendInfo)socketEventArg.UserToken).BufferSize < iSize)
            {
                byte[] txBuf = new byte[iSize];
                ((SendInfo)socketEventArg.UserToken).SetUserInfo(objUserData, iSize);
                Buffer.BlockCopy(buf, 0, txBuf, 0, iSize);
                socketEventArg.SetBuffer(txBuf, 0, iSize);
            }
            else
            {
                Buffer.BlockCopy(buf, 0, socketEventArg.Buffer, 0, iSize);
                socketEventArg.SetBuffer(0, iSize);
            }


            try
            {
                // On synchronous completion Completed is not raised, so Send_Completed is called
                // directly.
                if (!socket.SendAsync(socketEventArg))
                {
                    Send_Completed(this, socketEventArg);
                    return socketEventArg.SocketError;
                }
            }
            catch (SocketException sox)
            {
                Send_Completed(this, socketEventArg);
                return sox.SocketErrorCode;
            }
            catch (Exception)
            {
                socketEventArg.SocketError = SocketError.Shutdown;
                Send_Completed(this, socketEventArg);
                return SocketError.Shutdown;
            }
            return SocketError.Success;
        }



        /// <summary>
        /// Frames as a 4-byte big-endian payload length, one type byte, then the payload. For iSize
        /// 10 the buffer is 15 bytes: bytes 0–3 are 00 00 00 0A, byte 4 is the type, and bytes 5–14
        /// are the payload.
        /// </summary>
        private SocketError SendCynotorAsync(byte[] buf, int iSize, object objUserData)
        {
            System.Net.Sockets.SocketAsyncEventArgs socketEventArg = this.sockArgPool.Get();

            if (socketEventArg == null)
            {
                return SocketError.IOPending;
            }

            if (socketEventArg.UserToken == null)
            {
                socketEventArg.UserToken = new SendInfo(objUserData);
                socketEventArg.SocketError = SocketError.Success;
            }

            socketEventArg.Completed += this.Send_Completed;

            if (((SendInfo)socketEventArg.UserToken).BufferSize < iSize + 5)
            {
                byte[] txBuf = new byte[iSize + 5];
                ((SendInfo)socketEventArg.UserToken).SetUserInfo(objUserData, iSize + 5);
                Buffer.BlockCopy(buf, 0, txBuf, 5, iSize);
                socketEventArg.SetBuffer(txBuf, 0, iSize + 5);
            }
            else
            {
                Buffer.BlockCopy(buf, 0, socketEventArg.Buffer, 5, iSize);
                socketEventArg.SetBuffer(0, iSize + 5);
            }


            // The header is written after SetBuffer so it lands in whichever array the args now
            // hold. HostToNetworkOrder followed by BitConverter yields the length most significant
            // byte first on any host. The length counts only the payload, as in the zero-length
            // watchdog frames.
            socketEventArg.Buffer[4] = 3;
            Buffer.BlockCopy(BitConverter.GetBytes((IPAddress.HostToNetworkOrder(iSize))), 0, socketEventArg.Buffer, 0, 4);

            try
            {
                if (!socket.SendAsync(socketEventArg))
                {
                    Send_Completed(this, socketEventArg);
                    return socketEventArg.SocketError;
                }
            }
            catch (SocketException sox)
            {
                Send_Completed(this, socketEventArg);
                return sox.SocketErrorCode;
            }
            catch (Exception)
            {
                socketEventArg.SocketError = SocketError.Shutdown;
                Send_Completed(this, socketEventArg);
                return SocketError.Shutdown;
            }

            return SocketError.Success;
        }


        /// <summary>
        /// Same framing without the type byte: a 4-byte big-endian length, then the payload, so
        /// iSize 10 gives a 14-byte buffer.
        /// </summary>
        private SocketError SendOldCynotorAsync(byte[] buf, int iSize, object objUserData)
        {
            System.Net.Sockets.SocketAsyncEventArgs socketEventArg = this.sockArgPool.Get();

            if (socketEventArg == null)
            {
                return SocketError.IOPending;
            }

            if (socketEventArg.UserToken == null)
            {
                socketEventArg.UserToken = new SendInfo(objUserData);
                socketEventArg.SocketError = SocketError.Success;
            }
            socketEventArg.Completed += this.Send_Completed;

            if (((SendInfo)socketEventArg.UserToken).BufferSize < (iSize + 4))
            {
                byte[] txBuf = new byte[iSize + 4];
                ((SendInfo)socketEventArg.UserToken).SetUserInfo(objUserData, (iSize + 4));
                Buffer.BlockCopy(buf, 0, txBuf, 4, iSize);
                socketEventArg.SetBuffer(txBuf, 0, (iSize + 4));
            }
            else
            {
                Buffer.BlockCopy(buf, 0, socketEventArg.Buffer, 4, iSize);
                socketEventArg.SetBuffer(0, (iSize + 4));
            }


            Buffer.BlockCopy(BitConverter.GetBytes((IPAddress.HostToNetworkOrder(iSize))), 0, socketEventArg.Buffer, 0, 4);

            try
            {
                if (!socket.SendAsync(socketEventArg))
                {
                    Send_Completed(this, socketEventArg);
                    return socketEventArg.SocketError;
                }
            }
            catch (SocketException sox)
            {
                Send_Completed(this, socketEventArg);
                return sox.SocketErrorCode;
            }
            catch (Exception)
            {
                socketEventArg.SocketError = SocketError.Shutdown;
                Send_Completed(this, socketEventArg);
                return SocketError.Shutdown;
            }
            return SocketError.Success;
        }

        private void Send_Completed(object sender, SocketAsyncEventArgs e)
        {
            // SendCompleted is raised only for sends given a user object, under _globalLock.
            if (e.UserToken != null && ((SendInfo)e.UserToken).NotifySender)
            {
                lock (_globalLock)
                {
                    if (this.SendCompleted != null)
                    {
                        int iHeaderSize = 0;
                        switch (protocol)
                        {
                            case AsyncProtocol.CynotorAsync:
                                iHeaderSize = 5;
                                break;
                            case AsyncProtocol.OldCynotorAsync:
                                iHeaderSize = 4;
                                break;
                        }
                        CynotorAsyncEventArgs newe = new CynotorAsyncEventArgs(this);
                        newe.LastSocketError = e.SocketError;
                        newe.SetSendObjectParameter(((SendInfo)e.UserToken).usrSuppliedObject);
                        // Skip copies from the end of the header to the end of the whole array.
                        // The size is bytes sent minus the header: a 10-byte CynotorAsync payload
                        // sends 15 bytes and reports 10. RawTcp strips nothing.
                        newe.SetBuffer(e.Buffer.Skip<byte>(iHeaderSize).ToArray(), (e.BytesTransferred - iHeaderSize));
                        this.SendCompleted(this, newe);
                    }
                }
            }

            // The handler is removed before the args go back to the pool, so the next user
            // attaches its own.
            e.Completed -= this.Send_Completed;
            // Size 0 makes the next send allocate again: a watchdog send may put its own 5-byte
            // buffer into these args, and only the allocating branch records the user object.
            ((SendInfo)e.UserToken).SetUserInfo(null, 0);
            // Once the socket reports not connected, the args are disposed and the pool emptied
            // rather than returned.
            if (socket.Connected)
            {
                this.sockArgPool.Release(e);
            }
            else
            {
                e.UserToken = null;
                e.Dispose();
                this.sockArgPool.Clear();
            }
         }
        #endregion


        #region Internal Rx Service
        /// <summary>
        /// Arms the receive loop with one args object over rxBuf. Only one receive is outstanding,
        /// because the next is armed from the completion handler. On the outgoing path it is called
        /// from connectEventArg_Completed.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal void Start()
        {
            this.receiveArgs = new SocketAsyncEventArgs();
            this.receiveArgs.SetBuffer(rxBuf, 0, receiveBufferSize);
            this.receiveArgs.Completed += new EventHandler<SocketAsyncEventArgs>(receiveArgs_Completed);
            this.StartRx(receiveArgs);
        }

        private void StartRx(SocketAsyncEventArgs ev)
        {
            try
            {
                // A synchronous completion is handled on a pool thread, so a long run of
                // immediate completions does not recurse through receiveArgs_Completed.
                if (!this.socket.ReceiveAsync(ev))
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(_ => this.receiveArgs_Completed(this, ev));
                }
            }
            catch (Exception)
            {
                if (this.socket.Connected)
                {
                    this.socket.Shutdown(SocketShutdown.Both);
                    this.socket.Close();
                }

                if (protocol == AsyncProtocol.CynotorAsync)
                {
                    // The watchdog is stopped before the check below, so watchDog is null on the
                    // CynotorAsync path and TimedOut cannot be reported from here.
                    StopWatchdog();
                }

                if (this.Disconnected != null)
                {
                    CynotorAsyncEventArgs newev = new CynotorAsyncEventArgs(this);
                    if (watchDog != null && watchDog.WatchdogHasFired)
                    {
                        newev.LastSocketError = SocketError.TimedOut;
                    }
                    else
                    {
                        newev.LastSocketError = SocketError.ProtocolType;
                    }
                    this.Disconnected(this, newev);
                }

                this.sockArgPool.Clear();
                this.receiveArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(receiveArgs_Completed);
                this.receiveArgs.Dispose();
                this.receiveArgs = null;
            }
        }

        private void receiveArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Zero bytes means the peer closed the link; an error means the socket failed or was
            // closed here (on Linux an aborted receive still reports the previous byte count).
            // Both go to the disconnect branch below.
            if (e.SocketError == SocketError.Success && e.BytesTransferred > 0)
            {
                // Data is dispatched before the next receive is armed, so rxBuf is not overwritten
                // while parsing or DataRead handlers run.
                switch (protocol)
                {
                    case AsyncProtocol.CynotorAsync:
                        // False from Parse is a framing error. The link is torn down, Disconnected
                        // reports ProtocolType, and the method returns without re-arming
                        // receiving.
                        if (!parser.Parse(e.Buffer, e.BytesTransferred))
                        {
                            if (this.socket.Connected)
                            {
                                // Stopping the watchdog first keeps its timer from sending or
                                // alarming during teardown.
                                this.StopWatchdog();
                                this.socket.Shutdown(SocketShutdown.Both);
                                this.socket.Close();
                                this.receiveArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(receiveArgs_Completed);
                                this.receiveArgs.Dispose();
                                this.receiveArgs = null;

                                this.parser.Completed -= this.parser_Completed;
                                this.parser = null;

                                if (this.Disconnected != null)
                                {
                                    CynotorAsyncEventArgs newev = new CynotorAsyncEventArgs(this);
                                    newev.LastSocketError = SocketError.ProtocolType;
                                    this.Disconnected(this, newev);
                                }
                                this.sockArgPool.Clear();
                                return;
                            }
                        }
                        break;

                    case AsyncProtocol.OldCynotorAsync:
                        // The old protocol has no watchdog, so this teardown has no StopWatchdog.
                        if (!oldparser.Parse(e.Buffer, e.BytesTransferred))
                        {
                            if (this.socket.Connected)
                            {
                                this.socket.Shutdown(SocketShutdown.Both);
                                this.socket.Close();
                                this.receiveArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(receiveArgs_Completed);
                                this.receiveArgs.Dispose();
                                this.receiveArgs = null;

                                this.oldparser.Completed -= this.parser_Completed;
                                this.oldparser = null;

                                if (this.Disconnected != null)
                                {
                                    CynotorAsyncEventArgs newev = new CynotorAsyncEventArgs(this);
                                    newev.LastSocketError = SocketError.ProtocolType;
                                    this.Disconnected(this, newev);
                                }
                                this.sockArgPool.Clear();
                                return;
                            }
                        }
                        break;

                    case AsyncProtocol.RawTcp:
                        {
                            lock (_globalLock)
                            {
                                if (this.DataRead != null)
                                {
                                    CynotorAsyncEventArgs newev = new CynotorAsyncEventArgs(this);
                                    newev.LastSocketError = SocketError.Success;
                                    // DataRead gets rxBuf itself with the byte count; the next
                                    // receive reuses that array once handlers return.
                                    newev.SetBuffer(e.Buffer, e.BytesTransferred);
                                    this.DataRead(this, newev);
                                }
                            }
                            break;
                        }

                    default:
                        break;
                }

                // Re-armed under _globalLock. If the socket was closed meanwhile, StartRx takes
                // its exception path.
                lock (_globalLock)
                {
                    this.StartRx(e);
                }
            }
            else
            {
                // Disconnected is raised before StopWatchdog below, so an alarm that closed the
                // socket through EndConnection is still visible and reported as TimedOut. A normal
                // close by the peer arrives as 0 bytes with Success, which is what gets reported
                // then.
                lock (_globalLock)
                {
                    if (this.Disconnected != null)
                    {
                        CynotorAsyncEventArgs newev = new CynotorAsyncEventArgs(this);
                        if (watchDog != null && watchDog.WatchdogHasFired)
                        {
                            newev.LastSocketError = SocketError.TimedOut;
                        }
                        else
                        {
                            newev.LastSocketError = e.SocketError;
                        }
                        this.Disconnected(this, newev);
                    }
                    try
                    {
                        if (this.socket.Connected)
                        {
                            this.socket.Shutdown(SocketShutdown.Both);
                        }
                        // Close runs whether or not Connected is still true; exceptions are
                        // swallowed.
                        this.socket.Close();
                    }
                    catch (Exception)
                    { }
                }

                switch (protocol)
                {
                    case AsyncProtocol.CynotorAsync:
                        this.StopWatchdog();
                        this.parser.Completed -= this.parser_Completed;
                        break;

                    case AsyncProtocol.OldCynotorAsync:
                        this.oldparser.Completed -= this.parser_Completed;
                        break;
                }
                 
                // receiveArgs is disposed and dropped, and pooled send args are cleared.
                this.receiveArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(receiveArgs_Completed);
                this.receiveArgs.Dispose();
                this.receiveArgs = null;
                this.sockArgPool.Clear();
            }
        }

        /// <summary>
        /// Dispatches each frame the parser completes, holding the cynotor.ng.synchronization lock
        /// throughout; data events also take _globalLock. Watchdog frame types are traced under the
        /// watchdog activity.
        /// </summary>
        private void parser_Completed(object sender, CynotorParseResultArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                Activity activity = Activity.General;
                switch (e.MessageType)
                {
                    case EMessageType.WatchdogRequest:
                    case EMessageType.WatchdogResponse:
                    case EMessageType.DisableWatchdog:
                        activity = Activity.ConnectionWatchdog;
                        break;
                    default:
                        break;
                }

                using (var FunctionEntry = CLogTrace.FwFunctionEntry(activity))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(activity, "MessageType", e.MessageType);


                    switch (e.MessageType)
                    {
                        case EMessageType.Data:
                            lock (_globalLock)
                            {
                                if (this.DataRead != null)
                                {
                                    CynotorAsyncEventArgs newev = new CynotorAsyncEventArgs(this);
                                    newev.LastSocketError = SocketError.Success;
                                    newev.SetBuffer(e.Buffer, e.Size);
                                    this.DataRead(this, newev);
                                }
                            }
                            break;

                        // The reply frame comes from watchDog. Without a watchdog the send throws
                        // inside SendLinkTestResponse's catch, and no reply goes out.
                        case EMessageType.WatchdogRequest:
                            SendLinkTestResponse();
                            break;

                        case EMessageType.WatchdogResponse:
                            {
                                // watchDog is null after StopWatchdog, so a late response is
                                // ignored.
                                if (watchDog != null)
                                {
                                    watchDog.MarkLinkResponseReceived();
                                }

                            }
                            break;

                        // Stop disposes the timer, so the disable frame turns off alarms for the
                        // rest of the connection.
                        case EMessageType.DisableWatchdog:
                            watchDog.Stop();
                            break;

                        default:
                            cynotor.ng.logtrace.FwTrace(Activity.General, "MessageType is not implemented and will be ignored");
                            break;
                    }
                }

            }
        }




        #endregion

        #region Watchdog
        /// <summary>
        /// Creates the watchdog and sends the first link test at once. With a 10000 ms timeout:
        /// test at 0 s, a response marks it acknowledged, the 10 s tick sends the next test, and
        /// with no reply the 20 s tick raises WdAlarm. With the debug flag the timer never starts
        /// and a disable frame goes out first, but a link test is still sent.
        /// </summary>
        private void PrepareWatchdogOperation(int iWatchdogTimeout)
        {
            this.watchDog = new Watchdog(iWatchdogTimeout, this);

            this.watchDog.WdAlarm += new EventHandler<EventArgs>(this.watchDog_WdAlarm);
            this.watchDog.WdSend += new EventHandler<EventArgs>(this.watchDog_WdSend);

            if (!_bWatchdogDisabledInDebug)
            {
                this.watchDog.Start();
            }
            else
            {
                SendWatchdogDisableRequest();
            }
            SendLinkTest();
        }

        /// <summary>
        /// Sends the watchdog's shared request array itself through pooled args that
        /// watchSendDogArg_Completed returns. Any exception, including one from null pooled args,
        /// is swallowed, so an unsent test is skipped and the next tick alarms if no response came.
        /// </summary>
        private void SendLinkTest()
        {
            lock (cynotor.ng.synchronization)
            {
                using (var FunctionEntry = CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                {
                    if (!_bDisposed)
                    {
                        try
                        {
                            SocketAsyncEventArgs socketEventArg = this.sockArgPool.Get();
                            socketEventArg.Completed += new EventHandler<System.Net.Sockets.SocketAsyncEventArgs>(watchSendDogArg_Completed);
                            socketEventArg.SetBuffer(watchDog.BufferWdLinkTestRequest, 0, watchDog.BufferWdLinkTestRequest.Length);
                            if (!this.socket.SendAsync(socketEventArg))
                            {
                                watchSendDogArg_Completed(this, socketEventArg);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Answers a peer's link test with the response frame, using the same pooling and exception
        /// handling as SendLinkTest.
        /// </summary>
        private void SendLinkTestResponse()
        {
            lock (cynotor.ng.synchronization)
            {
                using (var FunctionEntry = CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "Connection", GetHashCode());
                    if (!_bDisposed)
                    {
                        try
                        {
                            SocketAsyncEventArgs socketEventArg = this.sockArgPool.Get();
                            socketEventArg.Completed += new EventHandler<System.Net.Sockets.SocketAsyncEventArgs>(watchSendDogArg_Completed);
                            socketEventArg.SetBuffer(watchDog.BufferWdLinkTestResponse, 0, watchDog.BufferWdLinkTestResponse.Length);
                            if (!this.socket.SendAsync(socketEventArg))
                            {
                                watchSendDogArg_Completed(this, socketEventArg);
                            }

                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends the disable frame, traced under the general activity rather than the watchdog one.
        /// </summary>
        private void SendWatchdogDisableRequest()
        {
            lock (cynotor.ng.synchronization)
            {
                using (var FunctionEntry = CLogTrace.FwFunctionEntry(Activity.General))
                {
                    if (!_bDisposed)
                    {
                        try
                        {
                            SocketAsyncEventArgs socketEventArg = this.sockArgPool.Get();
                            socketEventArg.Completed += new EventHandler<System.Net.Sockets.SocketAsyncEventArgs>(watchSendDogArg_Completed);
                            socketEventArg.SetBuffer(watchDog.BufferWdDisable, 0, watchDog.BufferWdDisable.Length);
                            if (!this.socket.SendAsync(socketEventArg))
                            {
                                watchSendDogArg_Completed(this, socketEventArg);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the args without touching UserToken. A SendInfo they carry keeps BufferSize 0,
        /// so the next data send allocates rather than writing into the watchdog's shared array.
        /// </summary>
        private void watchSendDogArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                e.Completed -= new EventHandler<System.Net.Sockets.SocketAsyncEventArgs>(watchSendDogArg_Completed);
                this.sockArgPool.Release(e);
            }
        }

        /// <summary>
        /// Runs from the timer tick, which already holds the synchronization lock; taking it again
        /// on the same thread is allowed.
        /// </summary>
        private void watchDog_WdSend(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (var FunctionEntry = CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "Connection", GetHashCode());

                    SendLinkTest();
                }
            }
        }

        /// <summary>
        /// Raises no event of its own. The receive error that follows reports TimedOut, because
        /// WatchdogHasFired is set before WdAlarm is raised.
        /// </summary>
        private void watchDog_WdAlarm(object sender, EventArgs e)
        {
            this.EndConnection();
        }

        /// <summary>
        /// Calls after the first do nothing, since watchDog is set to null here.
        /// </summary>
        private void StopWatchdog()
        {
            lock (_globalLock)
            {
                if (watchDog != null)
                {
                    this.watchDog.WdAlarm -= new EventHandler<EventArgs>(this.watchDog_WdAlarm);
                    this.watchDog.WdSend -= new EventHandler<EventArgs>(this.watchDog_WdSend);
                    this.watchDog.Dispose();
                    this.watchDog = null;
                }
            }
        }
        #endregion
    }
}
