// Stand-in for the VTP proxy and the proxy access server (PAS) behind it, servers that are not in
// the source. A TLS server on 127.0.0.1:443 (the client's fixed proxy port, certificate made at
// start) that speaks the tunnel's framing with the project's own VTP messages: it reads the
// client's identification and leaves it unanswered, echoes the probe packets, answers a PAS
// channel's info request with its own address as the proxy list and the "connectionserver" and
// "vtpwebgateway" records it was given, relays TCP channels to real TCP connections (each session
// message one data frame of the connection server's framing, DataProtocol.Cynotor, both ways) and
// RTP channels to UDP (adding and stripping the 12-byte RTP header), and serves a channel to the
// "vtpwebgateway" end point itself: a plain HTTP GET of the requested URL, whose body goes back in
// chunks. A channel ends with EndSession from either side, answered by the other.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Messaging;
using Control = Cynotor.Ng.Connections.Vtp.messages.VtpClientMessage.MessageType.EMessageType;

namespace VtpProxy
{
    public class Proxy : IDisposable
    {
        public const int Port = 443;
        private const int ChunkSize = 4096;
        private const string ServiceName = "vtpproxy";
        private static readonly HttpClient Http = new HttpClient();

        private readonly Dictionary<string, IPEndPoint> _records;
        private readonly IPEndPoint _webGateway;
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, Port);
        private readonly List<Link> _links = new List<Link>();
        private X509Certificate2 _certificate;
        private bool _disposed;

        public Proxy(IPEndPoint connectionServer, IPEndPoint webGateway)
        {
            _webGateway = webGateway;
            _records = new Dictionary<string, IPEndPoint>
            {
                { "connectionserver", connectionServer },
                { "vtpwebgateway", webGateway },
            };
        }

        public void Start()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + ServiceName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1)))
                    _certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
            }
            _listener.Start();
            Run(Accept);
        }

        public void Dispose()
        {
            Link[] links;
            lock (_links)
            {
                _disposed = true;
                links = _links.ToArray();
            }
            _listener.Stop();
            foreach (Link link in links)
                link.Close();
        }

        private static void Run(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var link = new Link(this, _listener.AcceptTcpClient());
                    lock (_links)
                    {
                        if (_disposed)
                        {
                            link.Close();
                            return;
                        }
                        _links.Add(link);
                    }
                    Run(link.Serve);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private enum Kind { Pas, Tcp, Rtp, Web }

        /// <summary>
        /// One channel of a link. PayloadSize is -1 on a variable-payload RTP channel.
        /// </summary>
        private class Channel
        {
            public int Number;
            public Kind Kind;
            public bool Ending;
            public bool Closed;
            public TcpClient Tcp;
            public UdpClient Udp;
            public int PayloadSize = -1;
            public byte PayloadType;
            public int FrameSize;
            public ushort Sequence;
            public uint Timestamp;
            public uint Ssrc;

            public void Close()
            {
                lock (this)
                {
                    Closed = true;
                    Tcp?.Dispose();
                    Udp?.Dispose();
                }
            }
        }

        /// <summary>
        /// One client's TLS link and its channels. Messages are encoded and decoded under the
        /// framework's lock (they share its encode buffer); the link is written outside it, one
        /// write per frame.
        /// </summary>
        private class Link
        {
            private readonly Proxy _proxy;
            private readonly TcpClient _client;
            private readonly SslStream _tls;
            private readonly Dictionary<int, Channel> _channels = new Dictionary<int, Channel>();
            private readonly VtpClientMessage _control = new VtpClientMessage();
            private readonly VtpSessionMessage _session = new VtpSessionMessage();
            private readonly PasClientMessage _pas = new PasClientMessage();
            private readonly WebGatewayMessage _web = new WebGatewayMessage();

            public Link(Proxy proxy, TcpClient client)
            {
                _proxy = proxy;
                _client = client;
                // Answers go out at once: a delayed probe echo fails the client's probe limits.
                client.NoDelay = true;
                _tls = new SslStream(client.GetStream());
            }

            public void Close()
            {
                Channel[] channels;
                lock (_channels)
                {
                    channels = new Channel[_channels.Count];
                    _channels.Values.CopyTo(channels, 0);
                    _channels.Clear();
                }
                foreach (Channel channel in channels)
                    channel.Close();
                _tls.Dispose();
                _client.Dispose();
                lock (_proxy._links)
                    _proxy._links.Remove(this);
            }

            public void Serve()
            {
                try
                {
                    _tls.AuthenticateAsServer(_proxy._certificate);
                    byte[] head = new byte[5];
                    while (true)
                    {
                        _tls.ReadExactly(head, 0, 1);
                        Channel channel = head[0] == 0 ? null : Find(head[0]);
                        if (channel != null && channel.Kind == Kind.Rtp)
                        {
                            // C->S RTP: [ch][payload of PayloadSize] or [ch][len lo][len hi][payload].
                            int size = channel.PayloadSize;
                            if (size < 0)
                            {
                                _tls.ReadExactly(head, 1, 2);
                                size = head[1] | head[2] << 8;
                            }
                            byte[] payload = new byte[size];
                            _tls.ReadExactly(payload);
                            ToUdp(channel, payload);
                            continue;
                        }
                        _tls.ReadExactly(head, 1, 4);
                        byte[] body = new byte[BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(1))];
                        _tls.ReadExactly(body);
                        if (head[0] == 0)
                            OnControl(body);
                        else
                            OnSession(head[0], channel, body);
                    }
                }
                catch (IOException)
                {
                }
                catch (AuthenticationException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                finally
                {
                    Close();
                }
            }

            private Channel Find(int number)
            {
                lock (_channels)
                    return _channels.TryGetValue(number, out Channel channel) ? channel : null;
            }

            private Channel Open(int number, Channel channel)
            {
                channel.Number = number;
                Channel old;
                lock (_channels)
                {
                    _channels.TryGetValue(number, out old);
                    _channels[number] = channel;
                }
                old?.Close();
                return channel;
            }

            private bool Remove(Channel channel)
            {
                lock (_channels)
                {
                    if (Find(channel.Number) != channel)
                        return false;
                    _channels.Remove(channel.Number);
                }
                channel.Close();
                return true;
            }

            /// <summary>
            /// Ends the channel from this side; the client's EndSession in answer removes it.
            /// </summary>
            private void End(Channel channel, int code, string reason)
            {
                lock (_channels)
                {
                    if (Find(channel.Number) != channel || channel.Ending)
                        return;
                    channel.Ending = true;
                }
                channel.Close();
                SendControl(Control.EndSession, channel.Number, code, reason);
            }

            private void OnControl(byte[] body)
            {
                Control type;
                int number;
                string address;
                int port;
                byte[] echo;
                var rtp = new Channel();
                lock (cynotor.ng.synchronization)
                {
                    if (!_control.Decode(body, body.Length) || !_control.ieMessageType.Present)
                        return;
                    type = _control.ieMessageType.m_eMessageType.Value;
                    number = _control.ieSessionNumber.sessionNumber.Value;
                    address = _control.ieDestinationAddress.address.Value;
                    port = _control.ieDestinationAddress.port.Value;
                    echo = _control.ieEchoData.payload;
                    if (type == Control.UdpRtpSessionRequest)
                    {
                        rtp.PayloadType = _control.ieRtpSessionInfo.payloadType.Value;
                        rtp.FrameSize = _control.ieRtpSessionInfo.frameSize.Value;
                        rtp.PayloadSize = _control.ieRtpSessionInfo.payloadSize.Value;
                    }
                    else if (type == Control.UdpRtpVarPayloadSessionRequest)
                    {
                        rtp.PayloadType = _control.ieRtpVarPayloadSessionInfo.payloadType.Value;
                        rtp.FrameSize = _control.ieRtpVarPayloadSessionInfo.samplesPerFrame.Value;
                    }
                }

                switch (type)
                {
                    case Control.PasServerSessionRequest:
                        Open(number, new Channel { Kind = Kind.Pas });
                        SendControl(Control.VtpTcpConnectionEstablished, number, 0, null);
                        break;

                    case Control.VtpTcpSessionRequest:
                        if (address == _proxy._webGateway.Address.ToString() && port == _proxy._webGateway.Port)
                        {
                            Open(number, new Channel { Kind = Kind.Web });
                            SendControl(Control.VtpTcpConnectionEstablished, number, 0, null);
                        }
                        else
                        {
                            Channel tcp = Open(number, new Channel { Kind = Kind.Tcp });
                            Run(() => FromTcp(tcp, address, port));
                        }
                        break;

                    case Control.UdpRtpSessionRequest:
                    case Control.UdpRtpVarPayloadSessionRequest:
                        rtp.Kind = Kind.Rtp;
                        Open(number, rtp);
                        rtp.Ssrc = (uint)Random.Shared.Next();
                        rtp.Udp = new UdpClient(AddressFamily.InterNetwork);
                        try
                        {
                            rtp.Udp.Connect(address, port);
                            Run(() => FromUdp(rtp));
                        }
                        catch (SocketException e)
                        {
                            End(rtp, -1, e.Message);
                        }
                        break;

                    case Control.EndSession:
                        Channel ended = Find(number);
                        if (ended != null && Remove(ended) && !ended.Ending)
                            SendControl(Control.EndSession, number, 0, "");
                        break;

                    case Control.EchoDataRequest:
                        byte[] frame;
                        lock (cynotor.ng.synchronization)
                        {
                            _control.Clear();
                            _control.ieMessageType.Present = true;
                            _control.ieMessageType.m_eMessageType = Control.EchoDataResponse;
                            _control.ieEchoData.Present = true;
                            _control.ieEchoData.payload.Set(echo, echo.Length);
                            frame = Frame(0, _control);
                        }
                        Write(frame);
                        break;
                }
            }

            private void OnSession(int number, Channel channel, byte[] body)
            {
                byte[] data;
                lock (cynotor.ng.synchronization)
                {
                    if (channel == null || !_session.Decode(body, body.Length) || !_session.ieEndPointData.Present)
                        return;
                    data = _session.ieEndPointData.binData;
                }

                switch (channel.Kind)
                {
                    case Kind.Pas:
                        byte[] frame;
                        lock (cynotor.ng.synchronization)
                        {
                            if (!_pas.Decode(data, data.Length) || _pas.ieMessageType.m_eMessageType.Value != PasClientMessage.MessageType.EMessageType.PasInfoRequest)
                                return;
                            frame = Frame(number, Session(PasInfoResponse()));
                        }
                        Write(frame);
                        break;

                    case Kind.Tcp:
                        try
                        {
                            channel.Tcp.GetStream().Write([.. DataProtocolHeader.Message(DataProtocol.Cynotor, data.Length), .. data]);
                        }
                        catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                        {
                            End(channel, -1, e.Message);
                        }
                        break;

                    case Kind.Web:
                        string url;
                        lock (cynotor.ng.synchronization)
                        {
                            if (!_web.Decode(data, data.Length) || !_web.ieUrl.Present)
                                return;
                            url = _web.ieUrl.url.Value;
                        }
                        Run(() => Fetch(channel, url));
                        break;
                }
            }

            /// <summary>
            /// This proxy as the proxy list, and the address records. Under the framework's lock.
            /// </summary>
            private PasClientMessage PasInfoResponse()
            {
                _pas.Clear();
                _pas.ieMessageType.Present = true;
                _pas.ieMessageType.m_eMessageType = PasClientMessage.MessageType.EMessageType.PasInfoResponse;
                var self = (IPEndPoint)_client.Client.LocalEndPoint;
                _pas.ieProxyList[0].Address = self.Address.ToString();
                _pas.ieProxyList[0].ServiceName = ServiceName;
                int i = 0;
                foreach (KeyValuePair<string, IPEndPoint> record in _proxy._records)
                {
                    _pas.ieDnsResponse[i].Name = record.Key;
                    _pas.ieDnsResponse[i].Addresses[0].IpAddress = record.Value.Address.ToString();
                    _pas.ieDnsResponse[i].Addresses[0].Port = record.Value.Port;
                    i++;
                }
                return _pas;
            }

            /// <summary>
            /// The message as the binary data of an EndPointData session message. Under the
            /// framework's lock.
            /// </summary>
            private VtpSessionMessage Session(CMessage message)
            {
                CBinaryField data = message;
                return Session(data.Value, data.BufferLength);
            }

            private VtpSessionMessage Session(byte[] data, int count)
            {
                _session.Clear();
                _session.ieMessageType.Present = true;
                _session.ieMessageType.m_eMessageType = VtpSessionMessage.MessageType.EMessageType.EndPointData;
                _session.ieEndPointData.Present = true;
                _session.ieEndPointData.binData.Set(data, count);
                return _session;
            }

            private void SendSession(int number, byte[] data, int count)
            {
                byte[] frame;
                lock (cynotor.ng.synchronization)
                    frame = Frame(number, Session(data, count));
                Write(frame);
            }

            private void SendControl(Control type, int number, int code, string reason)
            {
                byte[] frame;
                lock (cynotor.ng.synchronization)
                {
                    _control.Clear();
                    _control.ieMessageType.Present = true;
                    _control.ieMessageType.m_eMessageType = type;
                    _control.ieSessionNumber.Present = true;
                    _control.ieSessionNumber.sessionNumber = number;
                    if (reason != null)
                    {
                        _control.ieEndSessionReason.Present = true;
                        _control.ieEndSessionReason.reasonCode = code;
                        _control.ieEndSessionReason.reason = reason;
                    }
                    frame = Frame(0, _control);
                }
                Write(frame);
            }

            /// <summary>
            /// [channel][length, 4 bytes big-endian][message]. Under the framework's lock.
            /// </summary>
            private static byte[] Frame(int number, CMessage message)
            {
                message.Encode();
                byte[] frame = new byte[5 + message.EncodedBufferSize];
                frame[0] = (byte)number;
                BinaryPrimitives.WriteInt32BigEndian(frame.AsSpan(1), message.EncodedBufferSize);
                Buffer.BlockCopy(message.EncodedBuffer, 0, frame, 5, message.EncodedBufferSize);
                return frame;
            }

            private void Write(byte[] frame)
            {
                try
                {
                    lock (_tls)
                        _tls.Write(frame);
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }

            private void FromTcp(Channel channel, string address, int port)
            {
                var tcp = new TcpClient(AddressFamily.InterNetwork);
                try
                {
                    tcp.Connect(address, port);
                }
                catch (SocketException e)
                {
                    tcp.Dispose();
                    if (Remove(channel))
                        SendControl(Control.VtpTcpConnectionFailed, channel.Number, (int)e.SocketErrorCode, e.Message);
                    return;
                }
                lock (channel)
                {
                    channel.Tcp = tcp;
                    if (channel.Closed)
                    {
                        tcp.Dispose();
                        return;
                    }
                }
                SendControl(Control.VtpTcpConnectionEstablished, channel.Number, 0, null);
                byte[] header = new byte[5];
                try
                {
                    // Data frames go on, one session message each; the others are the link's own.
                    while (true)
                    {
                        tcp.GetStream().ReadExactly(header);
                        byte[] payload = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
                        tcp.GetStream().ReadExactly(payload);
                        if (header[4] == (byte)DataProtocolHeader.EMessageType.Data)
                            SendSession(channel.Number, payload, payload.Length);
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                End(channel, 0, "");
            }

            /// <summary>
            /// Sends the payload to UDP behind an RTP header of this channel's own sequence.
            /// </summary>
            private void ToUdp(Channel channel, byte[] payload)
            {
                byte[] packet = new byte[12 + payload.Length];
                packet[0] = 0x80;
                packet[1] = (byte)(channel.PayloadType & 0x7F);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), ++channel.Sequence);
                BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(4), channel.Timestamp += (uint)channel.FrameSize);
                BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(8), channel.Ssrc);
                payload.CopyTo(packet, 12);
                try
                {
                    channel.Udp.Send(packet);
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }

            /// <summary>
            /// RTP from UDP without its header, with the sequence number's low byte: [ch][seq]
            /// [payload of PayloadSize] (other sizes are dropped) or [ch][seq][length, 2 bytes
            /// big-endian][payload].
            /// </summary>
            private void FromUdp(Channel channel)
            {
                IPEndPoint from = null;
                while (true)
                {
                    byte[] packet;
                    try
                    {
                        packet = channel.Udp.Receive(ref from);
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        continue;
                    }
                    catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                    {
                        End(channel, -1, e.Message);
                        return;
                    }
                    // Exactly 12 bytes are stripped here, so any CSRC entries or header extension,
                    // which RTP counts as part of the header, stay in the payload.
                    int size = packet.Length - 12;
                    if (size < 0 || (channel.PayloadSize >= 0 && size != channel.PayloadSize))
                        continue;
                    int header = channel.PayloadSize >= 0 ? 2 : 4;
                    byte[] frame = new byte[header + size];
                    frame[0] = (byte)channel.Number;
                    frame[1] = packet[3];
                    if (header == 4)
                        BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(2), (ushort)size);
                    Buffer.BlockCopy(packet, 12, frame, header, size);
                    Write(frame);
                }
            }

            /// <summary>
            /// The web gateway: GETs the URL and answers with its status and the body in chunks,
            /// then ends the channel.
            /// </summary>
            private void Fetch(Channel channel, string url)
            {
                try
                {
                    using (HttpResponseMessage response = Http.Send(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead))
                    using (Stream body = response.Content.ReadAsStream())
                    {
                        byte[] buffer = new byte[ChunkSize];
                        int count = body.Read(buffer);
                        do
                        {
                            byte[] data;
                            lock (cynotor.ng.synchronization)
                            {
                                _web.Clear();
                                _web.ieMessageType.Present = true;
                                _web.ieMessageType.m_eMessageType = WebGatewayMessage.MessageType.EMessageType.WebRequestData;
                                _web.ieHttpResultCode.Present = true;
                                _web.ieHttpResultCode.resultCode = (int)response.StatusCode;
                                _web.ieBinaryData.Present = true;
                                _web.ieBinaryData.data.Set(buffer, count);
                                data = Frame(channel.Number, Session(_web));
                            }
                            Write(data);
                        }
                        while ((count = body.Read(buffer)) > 0);
                    }
                    End(channel, 0, "");
                }
                catch (Exception e) when (e is HttpRequestException || e is IOException || e is InvalidOperationException || e is TaskCanceledException)
                {
                    End(channel, -1, e.Message);
                }
            }
        }
    }
}
