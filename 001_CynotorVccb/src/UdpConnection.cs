/*
 * Carries RTP and optional RTCP for one remote endpoint over UDP sockets, with one receive thread
 * per socket and one send thread. Start opens the sockets and threads; the send thread connects
 * both sockets, which the receive threads wait for before reading, then drains a queue filled by
 * SendRtp and SendRtcp. Cancel clears Active and wakes the send thread, which closes the sockets
 * on its way out and so ends blocked receives. A socket error on any thread while still active is
 * logged, cancels the connection and raises UdpError under the shared global lock.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Concurrent;

namespace Cynotor.Vccb
{
    class UdpConnection
    {
        /// <summary>
        /// Manual reset event that wakes the send thread; it is reset before each drain, so a
        /// packet queued during the drain leaves it set and the next wait returns at once.
        /// </summary>
        private readonly ManualResetEvent SendEvent = new ManualResetEvent(false);
        private IPEndPoint RemoteRtpEndPoint;
        private IPEndPoint RemoteRtcpEndPoint;
        private Socket RtpSocket;
        private Socket RtcpSocket;
        /// <summary>
        /// Written by Cancel and read by all three threads as their loop condition; it also decides
        /// whether an exception is reported as an error.
        /// </summary>
        private bool Active;
        private int ConnectionIdx;
        private ConcurrentQueue<(bool isRtp, byte[] data)> SendQueue;
        private Thread SendThread;

        public object ClientReference { get; private set; }

        public UdpConnection(IPEndPoint remoteRtpEndPoint, IPEndPoint remoteRtcpEndpoint, object clientReference, int connectionIdx)
        {
            RemoteRtpEndPoint = remoteRtpEndPoint;
            RemoteRtcpEndPoint = remoteRtcpEndpoint;
            ClientReference = clientReference;
            ConnectionIdx = connectionIdx;
        }

        public event MediaConnection.MediaDataReceivedEventHandler UdpDataReceived;
        public event EventHandler<EventArgs> UdpError;

        public void Start()
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, $"IDX{{{ConnectionIdx}}} RTP{{{RemoteRtpEndPoint}}} RTCP{{{RemoteRtcpEndPoint}}}"))
            {
                Active = true;

                SendQueue = new ConcurrentQueue<(bool isRtp, byte[] data)>();

                RtpSocket = new Socket(RemoteRtpEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                // The RTP receive thread is started before the socket is connected and spins until
                // the send thread has connected it.
                new Thread(new ThreadStart(() => { RecvThreadFunc(RtpSocket, RemoteRtpEndPoint, true); })) { Name = "RTP Rx" }.Start();
                if (RemoteRtcpEndPoint != null)
                {
                    RtcpSocket = new Socket(RemoteRtcpEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                    new Thread(new ThreadStart(() => { RecvThreadFunc(RtcpSocket, RemoteRtcpEndPoint, false); })) { Name = "RTCP Rx" }.Start();
                }

                SendThread = new Thread(new ThreadStart(() => { SendThreadFunc(); })) { Name = "RTP Tx" };
                SendThread.Start();
            }
        }

        public void Cancel()
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, $"IDX{{{ConnectionIdx}}}"))
            {
                Active = false;
                SendEvent.Set();
            }
        }

        /// <summary>
        /// Copies the caller's bytes so the caller can reuse its buffer before the send thread gets
        /// to the packet.
        /// </summary>
        public void SendRtp(byte[] buffer, int offset, int count)
        {
            var copy = new byte[count];
            System.Buffer.BlockCopy(buffer, offset, copy, 0, count);
            SendQueue.Enqueue((true, copy));
            SendEvent.Set();
        }

        public void SendRtcp(byte[] buffer, int offset, int count)
        {
            // Without an RTCP endpoint, RTCP packets are dropped.
            if (RtcpSocket == null) { return; }
            var copy = new byte[count];
            System.Buffer.BlockCopy(buffer, offset, copy, 0, count);
            SendQueue.Enqueue((false, copy));
            SendEvent.Set();
        }

        private void SendThreadFunc()
        {
            try
            {
                // Connecting a UDP socket fixes its remote address and binds a local port, which
                // the receive threads need before they can call Receive.
                RtpSocket.Connect(RemoteRtpEndPoint);
                RtcpSocket?.Connect(RemoteRtcpEndPoint);

                while (Active)
                {
                    SendEvent.Reset();

                    while (Active && !SendQueue.IsEmpty)
                    {
                        if (SendQueue.TryDequeue(out var packet))
                        {
                            if (packet.isRtp)
                            {
                                RtpSocket.Send(packet.data);
                            }
                            else
                            {
                                RtcpSocket?.Send(packet.data);
                            }
                        }
                    }

                    // Blocks until a send or Cancel sets the event.
                    SendEvent.WaitOne();
                }
            }
            catch (Exception exception)
            {
                // Exceptions after Cancel come from shutdown and are not reported.
                if (Active)
                {
                    lock (global::cynotor.ng.synchronization)
                    {
                        using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, $"IDX{{{ConnectionIdx}}}"))
                        {
                            global::cynotor.ng.logtrace.Trace(0, $"UDP(Send) error occured: {exception}");
                            Cancel();
                            UdpError?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }

            // Closing the sockets makes any blocked Receive in the receive threads throw, ending
            // them quietly because Active is already false.
            try
            {
                RtpSocket.Close();
                RtpSocket.Dispose();
            }
            catch
            {

            }

            if(RtcpSocket != null)
            {
                try
                {
                    RtcpSocket.Close();
                    RtcpSocket.Dispose();
                }
                catch
                {
                }
            }
        }

        private void RecvThreadFunc(Socket socket, IPEndPoint endPoint, bool audio)
        {
            try
            {
                // Polls every millisecond until the send thread has connected this socket or the
                // connection is cancelled.
                while (Active && !socket.Connected)
                {
                    Thread.Sleep(1);
                }
                var receiveBuffer = new byte[1600];
                while (Active)
                {
                    // Blocks until a datagram arrives; at most 1600 bytes of each datagram are
                    // taken.
                    var payloadLength = socket.Receive(receiveBuffer);
                    if(payloadLength > 0)
                    {
                        lock(global::cynotor.ng.synchronization)
                        {
                            // The same receive buffer is handed to each event and overwritten by
                            // the next receive, so handlers must copy any bytes they keep; the
                            // global lock serializes delivery with the rest of the media code.
                            var eventArgs = new MediaConnection.MediaDataReceivedEventArgs(ConnectionIdx, audio, receiveBuffer, payloadLength);
                            UdpDataReceived?.Invoke(this, eventArgs);
                        }

                    }
                }
            }
            catch (Exception exception)
            {

                if (Active)
                {
                    lock (global::cynotor.ng.synchronization)
                    {
                        using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, $"IDX{{{ConnectionIdx}}}"))
                        {
                            global::cynotor.ng.logtrace.Trace(0, $"UDP(Recv) error occured: {exception}");
                            Cancel();
                            UdpError?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }
    }
}
