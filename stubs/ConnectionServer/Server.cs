// Stands in for the connection server and the servers behind it (user server, error server,
// client settings server, verification, local access, SMS, phone-to-phone, GSM proxy and call
// control servers, a media echo, the Facebook sign-in check), which can't be had: it listens on
// 127.0.0.1 over TCP and over TLS (a self-signed certificate made at start) with the project's
// own framing and messages, keeps its users and their data in memory (seeded from data.json) and
// computes every answer from that state (Handlers/).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Messaging;
using Messages;

namespace ConnectionServer
{
    public class Server : IDisposable
    {
        readonly TcpListener _tcp;
        readonly TcpListener _tls;
        readonly X509Certificate2 _certificate;
        readonly List<Link> _links = new List<Link>();
        readonly List<string> _received = new List<string>();

        public Server(string dataFile, int tcpPort, int tlsPort)
        {
            Data = Data.Load(dataFile);
            _tcp = new TcpListener(IPAddress.Loopback, tcpPort);
            _tls = new TcpListener(IPAddress.Loopback, tlsPort);
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1)))
                    _certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
            }
        }

        public Data Data { get; }

        /// <summary>
        /// The media gateway's RTP and RTCP ends that calls are given (UdpEcho.cs).
        /// </summary>
        public UdpEcho Rtp { get; } = new UdpEcho(0);
        public UdpEcho Rtcp { get; } = new UdpEcho(0);

        public int TcpPort => ((IPEndPoint)_tcp.LocalEndpoint).Port;

        public int TlsPort => ((IPEndPoint)_tls.LocalEndpoint).Port;

        /// <summary>
        /// Time between two ieAckRequests on a link.
        /// </summary>
        public TimeSpan AckInterval { get; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Raised with the name of each request as it arrives ("UserAccount.eLogonRequest",
        /// "Portal.Test", "AckResponse", ...) and with notes the handlers add.
        /// </summary>
        public event Action<string> Arrived;

        /// <summary>
        /// Everything raised through Arrived so far, in order.
        /// </summary>
        public string[] Received
        {
            get { lock (_received) return _received.ToArray(); }
        }

        public void Start()
        {
            _tcp.Start();
            _tls.Start();
            Accept(_tcp, null);
            Accept(_tls, _certificate);
        }

        async void Accept(TcpListener listener, X509Certificate2 certificate)
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                var link = new Link(this, client, certificate);
                lock (_links) _links.Add(link);
                new Thread(link.Run) { IsBackground = true }.Start();
            }
        }

        internal void Record(string name)
        {
            lock (_received) _received.Add(name);
            Arrived?.Invoke(name);
        }

        public void Dispose()
        {
            _tcp.Stop();
            _tls.Stop();
            lock (_links)
                foreach (Link link in _links)
                    link.Close();
            _certificate.Dispose();
            Rtp.Dispose();
            Rtcp.Dispose();
        }
    }

    /// <summary>
    /// One client's connection: the framing, the watchdog answers, the ack requests now and then,
    /// and what the handlers remember of the client (the nonce issued, the user signed in).
    /// </summary>
    public class Link
    {
        readonly TcpClient _client;
        readonly X509Certificate2 _certificate;
        readonly object _write = new object();
        Stream _stream;
        Timer _ack;

        internal Link(Server server, TcpClient client, X509Certificate2 certificate)
        {
            Server = server;
            _client = client;
            _certificate = certificate;
            RemoteAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
        }

        public Server Server { get; }
        public IPAddress RemoteAddress { get; }
        /// <summary>The user signed in on this link, or null.</summary>
        public User User { get; set; }
        public string Nonce { get; set; }
        public ulong Tick { get; set; }
        /// <summary>Its calls, alerting or connected (Handlers/CallControl.cs).</summary>
        public List<Call> Calls { get; } = new List<Call>();

        internal void Run()
        {
            try
            {
                _stream = _client.GetStream();
                if (_certificate != null)
                {
                    var tls = new SslStream(_stream);
                    tls.AuthenticateAsServer(_certificate);
                    _stream = tls;
                }
                _ack = new Timer(_ => SendAckRequest(), null, Server.AckInterval, Server.AckInterval);
                byte[] header = new byte[5];
                while (true)
                {
                    _stream.ReadExactly(header, 0, 5);
                    byte[] payload = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
                    _stream.ReadExactly(payload, 0, payload.Length);
                    switch ((DataProtocolHeader.EMessageType)header[4])
                    {
                        case DataProtocolHeader.EMessageType.WatchdogRequest:
                            Write(DataProtocolHeader.WatchdogResponse, null);
                            break;
                        case DataProtocolHeader.EMessageType.IdentificationTest:
                            Write(DataProtocolHeader.IdentificationTestResponse, null);
                            break;
                        case DataProtocolHeader.EMessageType.Data:
                            lock (cynotor.ng.synchronization)
                            {
                                var message = new VoipClientAndConnectionServerMessage();
                                try
                                {
                                    if (message.Decode(payload, payload.Length))
                                        Handlers.Dispatch(this, message);
                                }
                                catch (Exception e)
                                {
                                    Server.Record("Failed " + (e.InnerException ?? e).Message);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        void SendAckRequest()
        {
            lock (cynotor.ng.synchronization)
            {
                var message = new VoipClientAndConnectionServerMessage();
                message.ieAckRequest.Present = true;
                Send(message);
            }
        }

        /// <summary>
        /// Sends a message to the client; call under lock (cynotor.ng.synchronization).
        /// </summary>
        public void Send(VoipClientAndConnectionServerMessage message)
        {
            CBinaryField payload = message;
            Write(DataProtocolHeader.Message(DataProtocol.Cynotor, payload.BufferLength), payload.Value);
        }

        void Write(byte[] header, byte[] payload)
        {
            try
            {
                lock (_write)
                {
                    _stream.Write(header);
                    if (payload != null)
                        _stream.Write(payload);
                    _stream.Flush();
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        internal void Close()
        {
            _ack?.Dispose();
            _client.Close();
        }
    }
}
