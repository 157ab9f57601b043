/*
 * Keeps a connected UDP socket to one host and port, reconnects after failures, and reports state
 * and received datagrams to an IUdp. Start records the target and calls StartConnection. A
 * successful connect stores the socket, sets the state to Up, calls IUdp.Up and begins a receive
 * loop in which each completed receive calls IUdp.Data and posts the next one. A failed connect,
 * send or receive closes any open socket, calls IUdp.Down if the state was Up, and starts a timer
 * whose expiry calls StartConnection again. Cancel nulls _ItfUdp, which Canceled tests, and closes
 * the socket and timer.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;

using Cynotor.Ng.TimersV2;


namespace Cynotor.Ng.Connections.Udp
{
    internal class UdpInstance : ITimers
    {
        /// <summary>
        /// When true, the receive loop is started inside a TraceDisabler scope in the connect
        /// handler.
        /// </summary>
        public bool DisableTraceOnData { get; set; }

        string _Host;
        int _Port;
        IUdp _ItfUdp;

        object _ClientReference;
        Socket _UdpSocket;

        /// <summary>
        /// A null interface is the cancel flag. Handlers check it again after each IUdp callback,
        /// because the callback may have cancelled the instance.
        /// </summary>
        private bool Canceled
        {
            get { return _ItfUdp == null; }
        }

        /// <summary>
        /// Up only between a successful connect and the first failed send or receive; Send drops
        /// data while the state is Down.
        /// </summary>
        UdpState _UdpState;
        enum UdpState
        {
            Down,
            Up
        }

        object _SystemReferenceTimer;

        public UdpInstance()
        {
            DisableTraceOnData = false;
        }
        public void Start(string host, int port, IUdp iUdp, object ClientReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Udp, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Udp, "host", host);
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Udp, "port", port);

                _ItfUdp = iUdp;
                _ClientReference = ClientReference;

                _Host = host;
                _Port = port;

                _UdpState = UdpState.Down;

                StartConnection();
            }

        }

        /// <summary>
        /// Closing the socket makes a pending receive complete with an error, which the receive
        /// handler then ignores because Canceled is already true.
        /// </summary>
        public void Cancel()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Udp, this))
            {
                _ItfUdp = null;
                _ClientReference = null;

                if (_UdpSocket != null)
                {
                    _UdpSocket.Close();
                    _UdpSocket = null;
                }

                if (_SystemReferenceTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(_SystemReferenceTimer);
                    _SystemReferenceTimer = null;
                }
            }
        }

        /// <summary>
        /// Data is sent only while Up and is otherwise dropped without notice; Data and Count are
        /// passed to Pop to build the send args.
        /// </summary>
        public void Send(byte[] Data, int Count)
        {
            switch (_UdpState)
            {
                case UdpState.Up:
                    {
                        SocketAsyncEventArgs udpSendArg = SocketAsyncEventArgsPool.Instance.Pop(this, LogTrace.Activity.Udp, _udpSendArg_Completed, Data, Count);
                        // SendAsync returns false on synchronous completion, and then Completed is
                        // not raised. In that case the handler is run on a new thread under the
                        // shared synchronization lock.
                        if (!_UdpSocket.SendAsync(udpSendArg))
                        {
                            new System.Threading.Thread(() =>
                            {
                                lock (cynotor.ng.synchronization)
                                {
                                    _udpSendArg_Completed(this, udpSendArg);
                                }
                            }).Start();
                        }
                    }
                    break;
                default:
                    break;
            }

        }

        private void StartConnection()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Udp, this))
            {
                SocketAsyncEventArgs udpConnectArg = SocketAsyncEventArgsPool.Instance.Pop(this, LogTrace.Activity.Udp, _udpConnectArg_Completed);
                IPAddress ip;
                if (IPAddress.TryParse(_Host, out ip))
                {
                    udpConnectArg.RemoteEndPoint = new IPEndPoint(ip, _Port);
                }
                else
                {
                    udpConnectArg.RemoteEndPoint = new DnsEndPoint(_Host, _Port);
                }

                // Connecting a datagram socket sends nothing; it fixes the default remote endpoint
                // used by SendAsync and ReceiveAsync. A synchronous completion is run on a new
                // thread under the shared lock.
                if (!Socket.ConnectAsync(SocketType.Dgram, ProtocolType.Udp, udpConnectArg))
                {
                    new System.Threading.Thread(() =>
                    {
                        lock (cynotor.ng.synchronization)
                        {
                            _udpConnectArg_Completed(this, udpConnectArg);
                        }
                    }).Start();
                }
            }
        }

        private void _udpConnectArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {
                if (!Canceled)
                {
                    _UdpSocket = e.ConnectSocket;
                    // StartReceivingData later sizes each receive's args from this value.
                    _UdpSocket.ReceiveBufferSize = 8192;

                    _UdpState = UdpState.Up;

                    _ItfUdp.Up(this, _ClientReference);

                    // The Up callback may have cancelled the instance, and in that case no receive
                    // is posted.
                    if (!Canceled)
                    {
                        if (DisableTraceOnData)
                            cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Udp, "Data reception will NOT be traced");

                        using (DisableTraceOnData ? new LogTrace.TraceDisabler() : null)
                        {
                            StartReceivingData();
                        }
                    }
                }
            }
            else
            {
                if (!Canceled)
                {
                    // Connect failures keep retrying: each expiry runs StartConnection again, and
                    // that connect can fail and start the timer once more.
                    cynotor.ng.timersv2.Start(10000u, this, null, out _SystemReferenceTimer);
                }
            }

            SocketAsyncEventArgsPool.Instance.Push(e);
        }

        private void _udpSendArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            // A successful send needs nothing beyond returning its args to the pool.
            if (e.SocketError == SocketError.Success)
            {
            }
            else
            {
                if (!Canceled)
                {
                    // Down is reported only on the change from Up to Down, because the state is
                    // set to Down before the callback.
                    if (_UdpState == UdpState.Up)
                    {
                        _UdpState = UdpState.Down;

                        _ItfUdp.Down(this, _ClientReference, e.SocketError.ToString());
                    }

                    if (!Canceled)
                    {
                        if (_UdpSocket != null)
                        {
                            _UdpSocket.Close();
                            _UdpSocket = null;
                        }

                        cynotor.ng.timersv2.Start(10000u, this, null, out _SystemReferenceTimer);
                    }
                }
            }

            SocketAsyncEventArgsPool.Instance.Push(e);
        }

        private void _udpReceiveArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Udp, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Udp, "SocketError", e.SocketError);

                if (e.SocketError == SocketError.Success)
                {
                    if (!Canceled)
                    {
                        // Only the first BytesTransferred bytes of e.Buffer hold the datagram, and
                        // these args are pushed back to the pool once this handler has run.
                        _ItfUdp.Data(this, _ClientReference, e.Buffer, e.BytesTransferred);

                        if (!Canceled)
                        {
                            StartReceivingData();
                        }
                        else
                        {
                            cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Udp, "Socket is closed/canceled in data handler...we are done");
                        }

                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Udp, "Socket is closed/canceled...we are done");
                    }
                }
                else
                {
                    if (!Canceled)
                    {
                        if (_UdpState == UdpState.Up)
                        {
                            _ItfUdp.Down(this, _ClientReference, e.SocketError.ToString());
                        }

                        if (!Canceled)
                        {
                            // The retry timer starts only when a socket was still open. A receive
                            // error that arrives after the socket was already closed, for example
                            // by a failing send that started its own timer, therefore starts no
                            // second timer.
                            if (_UdpSocket != null)
                            {
                                _UdpSocket.Close();
                                _UdpSocket = null;

                                cynotor.ng.timersv2.Start(10000u, this, null, out _SystemReferenceTimer);
                            }
                        }

                        // Set even when the Down callback cancelled the instance.
                        _UdpState = UdpState.Down;
                    }
                }

                SocketAsyncEventArgsPool.Instance.Push(e);
            }
        }

        private void StartReceivingData()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Udp, this))
            {
                // Each receive takes fresh args from the pool. The completion handler posts the
                // next receive, so one receive is outstanding at a time.
                SocketAsyncEventArgs receiveBuffer = SocketAsyncEventArgsPool.Instance.Pop(this, LogTrace.Activity.Udp, _udpReceiveArg_Completed, _UdpSocket.ReceiveBufferSize);

                if (!_UdpSocket.ReceiveAsync(receiveBuffer))
                {
                    // A synchronous completion is handled on a pool thread under the shared lock,
                    // so many receives that complete at once do not chain calls on one stack.
                    SocketAsyncEventArgsPool.Instance.CompletedSynchronously(receiveBuffer);
                }
            }
        }

        /// <summary>
        /// The fired timer's handle is dropped before reconnecting, so a later Cancel does not try
        /// to cancel a timer that has already expired.
        /// </summary>
        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Udp, this))
            {
                _SystemReferenceTimer = null;

                StartConnection();
            }
        }
    }
}
