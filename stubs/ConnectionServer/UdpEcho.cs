// Stands in for the UDP ends behind the connection server that can't be had: the media gateway's
// RTP and RTCP ports a call's bearer answer names (the far end's audio is the caller's own, sent
// back), and the RTP probe's echo server on UDP 8192 that the client tests before it chooses a
// connection (it sends 36-byte packets and counts the ones that come back unchanged).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ConnectionServer
{
    /// <summary>
    /// Sends every datagram back to where it came from, on 127.0.0.1.
    /// </summary>
    public class UdpEcho : IDisposable
    {
        /// <summary>
        /// The port of the client's RTP probe (TestRtp.cs).
        /// </summary>
        public const int ProbePort = 8192;

        readonly UdpClient _socket;

        /// <summary>
        /// 0 picks a free port.
        /// </summary>
        public UdpEcho(int port)
        {
            _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(Run) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_socket.Client.LocalEndPoint).Port;

        void Run()
        {
            IPEndPoint from = null;
            while (true)
            {
                try
                {
                    _socket.Send(_socket.Receive(ref from), from);
                }
                // A datagram to a client that has gone reports back on the next receive.
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset) { }
                catch (Exception) { return; }
            }
        }

        public void Dispose()
        {
            _socket.Dispose();
        }
    }
}
