/*
 * Integration tests for the VTP tunnel client, run against a proxy and loopback servers that all
 * tests in the class share through an xunit class fixture. Tunnel implements every callback
 * interface and stores what arrives, and the in-memory Settings supplies proxy lists and records
 * saved start positions. Client calls and reads of Tunnel or Settings state happen under
 * cynotor.ng.synchronization, and Until polls under that same lock. Most tests connect a tunnel,
 * may open a connectionserver, media or webgateway session over it, check what is relayed, and
 * then cancel the tunnel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Cynotor.Ng.Connections.Vtp;
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Vtp.Sessions;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Ng.Connections.Vtp.proxy.normal;
using Xunit;

namespace Cynotor.Tests
{
    /// <summary>
    /// The class fixture creates one Servers before the first test in the class and disposes it
    /// after the last, so every test shares the same servers and the OpenTcp counter.
    /// </summary>
    public class VtpTests : IClassFixture<VtpTests.Servers>
    {
        /// <summary>
        /// The stand-in proxy on 127.0.0.1:443 and the loopback servers behind it: a TCP echo
        /// ("connectionserver"), a UDP echo and an HTTP server. The "vtpwebgateway" record names
        /// the proxy itself.
        /// </summary>
        public class Servers : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS choose a free port; the actual endpoint is read from
            /// LocalEndpoint after Start and handed to the proxy.
            /// </summary>
            public readonly TcpListener TcpEcho = new TcpListener(IPAddress.Loopback, 0);
            public readonly ConnectionServer.UdpEcho UdpEcho = new ConnectionServer.UdpEcho(0);
            public readonly HttpListener Http = new HttpListener();
            public readonly string Url;
            /// <summary>
            /// 10000 bytes cycling through 0 to 255, so any loss or reordering in the web relay
            /// shows up when the bytes are compared.
            /// </summary>
            public readonly byte[] Page = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
            public readonly VtpProxy.Proxy Proxy;
            /// <summary>
            /// The number of accepted echo connections not yet closed; the accept and echo threads
            /// change it with Interlocked.
            /// </summary>
            public int OpenTcp;

            public Servers()
            {
                // The framework is started before any proxy or client object is created.
                Framework.EnsureStarted();
                TcpEcho.Start();
                // A throwaway listener on port 0 picks a free port for the HttpListener prefix and
                // then releases it.
                var port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
                port.Stop();
                Http.Prefixes.Add(Url);
                Http.Start();
                // The accept loop counts each echo connection as open before handing it to its own
                // thread.
                Run(() => { while (true) { TcpClient peer = TcpEcho.AcceptTcpClient(); Interlocked.Increment(ref OpenTcp); Run(() => Echo(peer)); } });
                // Every HTTP request gets the same Page body whatever its path; disposing the
                // response closes it.
                Run(() => { while (true) using (HttpListenerResponse response = Http.GetContext().Response) response.OutputStream.Write(Page); });
                var tcpEcho = (IPEndPoint)TcpEcho.LocalEndpoint;
                // The proxy is given the TCP echo endpoint and a loopback endpoint on
                // VtpProxy.Proxy.Port.
                Proxy = new VtpProxy.Proxy(tcpEcho, new IPEndPoint(IPAddress.Loopback, VtpProxy.Proxy.Port));
                Proxy.Start();
            }

            static void Run(ThreadStart loop)
            {
                // Background threads do not keep the test process alive; the filtered exceptions
                // are those raised when Dispose stops a listener under a blocking accept or
                // GetContext, which ends the loop quietly.
                new Thread(() => { try { loop(); } catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is HttpListenerException) { } }) { IsBackground = true }.Start();
            }

            void Echo(TcpClient peer)
            {
                using (peer)
                {
                    byte[] buffer = new byte[4096];
                    int count;
                    try
                    {
                        // Read returns 0 when the peer closes, which ends the loop; the decrement
                        // runs after the using block has closed the client, even when a read
                        // throws IOException.
                        while ((count = peer.GetStream().Read(buffer)) > 0)
                            peer.GetStream().Write(buffer, 0, count);
                    }
                    catch (IOException) { }
                }
                Interlocked.Decrement(ref OpenTcp);
            }

            public void Dispose()
            {
                Proxy.Dispose();
                // Stopping the listeners unblocks the accept and GetContext loops, whose threads
                // then leave through the filtered catch in Run.
                TcpEcho.Stop();
                UdpEcho.Dispose();
                Http.Close();
            }
        }

        /// <summary>
        /// The host's settings, kept in memory.
        /// </summary>
        class Settings : ISettings
        {
            /// <summary>
            /// These stay null unless a test sets them; the client stores proxy lists it saves
            /// through SetProxies and SetEmergencyProxies.
            /// </summary>
            public List<VtpSettings.Proxy> Proxies, Emergency;
            /// <summary>
            /// Returned by GetTimedStartPosition, so a test can choose the index where the proxy
            /// search begins.
            /// </summary>
            public int StartPosition = -1;
            /// <summary>
            /// Every value the client passes to SetTimedStartPosition, in call order.
            /// </summary>
            public readonly List<int> StartPositions = new List<int>();
            public string GetDeviceId() { return "device-1"; }
            public Dictionary<string, string> GetOptions() { return null; }
            public void SetOptions(Dictionary<string, string> options) { }
            public List<VtpSettings.Proxy> GetProxies() { return Proxies; }
            public void SetProxies(List<VtpSettings.Proxy> proxies) { Proxies = proxies; }
            public List<VtpSettings.Proxy> GetEmergencyProxies() { return Emergency; }
            public void SetEmergencyProxies(List<VtpSettings.Proxy> proxies) { Emergency = proxies; }
            public int GetPosition() { return -1; }
            public void SetPosition(int position) { }
            /// <summary>
            /// Environment.TickCount64 is monotonic milliseconds since system start, so clock
            /// changes do not affect the client's time comparisons.
            /// </summary>
            public long GetTime() { return Environment.TickCount64; }
            public long GetTimedStartTime() { return -1; }
            public void SetTimedStartTime(long time) { }
            public int GetTimedStartPosition() { return StartPosition; }
            public void SetTimedStartPosition(int position) { StartPositions.Add(position); }
            public long GetSearchPositionTime() { return -1; }
            public void ResetSearchPositionTime(long time) { }
        }

        /// <summary>
        /// Takes the callbacks of the client and of all three session kinds and stores them in
        /// fields; tests read these fields only through Until or inside the lock.
        /// </summary>
        class Tunnel : IClient, IConnectionServer, IMedia, IWebGateway
        {
            /// <summary>
            /// The client handle filled by Start; Cancel takes it by ref.
            /// </summary>
            public object Client;
            public bool Connected, SessionUp;
            /// <summary>
            /// Failures from connectionserver, media and webgateway sessions all land in
            /// SessionFailure, so a test can wait on one field for any session kind.
            /// </summary>
            public string Failure, SessionFailure;
            public readonly List<byte> Data = new List<byte>();
            public readonly List<byte[]> Rtp = new List<byte[]>();
            /// <summary>
            /// The rebuilt RTP sequence number of each packet, index for index with Rtp.
            /// </summary>
            public readonly List<short> Sequences = new List<short>();
            public readonly List<(byte[] data, bool final)> Chunks = new List<(byte[], bool)>();
            void IClient.Connected(object systemReference, object clientReference) { Connected = true; }
            void IClient.Failed(object systemReference, object clientReference, string description) { Failure = description; }
            void IConnectionServer.Connected(object systemReference, object clientReference) { SessionUp = true; }
            /// <summary>
            /// Only count bytes starting at offset are copied, because the buffer may hold more.
            /// </summary>
            void IConnectionServer.Data(object systemReference, object clientReference, byte[] data, int offset, int count) { Data.AddRange(data.Skip(offset).Take(count)); }
            void IConnectionServer.Failed(object systemReference, object clientReference, string reason) { SessionFailure = reason; }
            void IMedia.RtpData(object systemReference, object clientReference, byte[] data, int offset, int count, short sequenceNumber, int timestamp) { Rtp.Add(data.Skip(offset).Take(count).ToArray()); Sequences.Add(sequenceNumber); }
            void IMedia.Failed(object systemReference, object clientReference, string description) { SessionFailure = description; }
            void IWebGateway.Data(object systemReference, object clientReference, byte[] data, bool final) { Chunks.Add((data, final)); }
            void IWebGateway.Failed(object systemReference, object clientReference, string reason) { SessionFailure = reason; }
        }

        static VtpSettings.Proxy Loopback(string serviceName)
        {
            return new VtpSettings.Proxy(IpAddress.StringToInt("127.0.0.1"), serviceName, false);
        }

        static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            // Holding the same lock as the client calls lets the condition read Tunnel and
            // Settings state consistently; it returns false on timeout.
            return Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return condition(); }, milliseconds);
        }

        static Tunnel Connect(ISettings settings, string enforcedProxy)
        {
            var tunnel = new Tunnel();
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.vtp.client.Start(tunnel, null, out tunnel.Client, settings, enforcedProxy);
            Assert.True(Until(() => tunnel.Connected, 15000), tunnel.Failure);
            return tunnel;
        }

        static void Cancel(Tunnel tunnel)
        {
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.vtp.client.Cancel(ref tunnel.Client);
        }

        readonly Servers _servers;

        public VtpTests(Servers servers)
        {
            _servers = servers;
        }

        [Fact]
        public void TunnelProbesTheProxyOfTheSettingsAndSavesThePasRecords()
        {
            // The configured entry has the service name "configured", but after connecting the
            // list holds the single vtpproxy entry that the client saved from the PAS records.
            var settings = new Settings { Proxies = new List<VtpSettings.Proxy> { Loopback("configured") } };
            Tunnel tunnel = Connect(settings, null);
            lock (cynotor.ng.synchronization)
                Assert.Equal("Address[127.0.0.1] ServiceName[vtpproxy]", settings.Proxies.Single().toString());
            Cancel(tunnel);
        }

        [Fact]
        public void NextSearchStartsAtTheGroupOfTheWorkingProxy()
        {
            // Groups of two: the search starts at the second group, whose first proxy answers.
            var settings = new Settings { Proxies = new List<VtpSettings.Proxy> { Loopback("a"), Loopback("b"), Loopback("c") }, StartPosition = 2 };
            // With three proxies in groups of two, index 2 is the first proxy of the second group,
            // and the first recorded start position is expected to be that same index.
            Tunnel tunnel = Connect(settings, null);
            lock (cynotor.ng.synchronization)
                Assert.Equal(2, settings.StartPositions[0]);
            Cancel(tunnel);
        }

        [Fact]
        public void APasResponseWithTheSameProxiesBringsItsOptions()
        {
            var settings = new Settings { Proxies = new List<VtpSettings.Proxy> { Loopback("a") } };
            var response = new PasClientMessage();
            lock (cynotor.ng.synchronization)
            {
                var selection = new ProxySelection(settings);
                response.ieMessageType.Present = true;
                response.ieMessageType.m_eMessageType = PasClientMessage.MessageType.EMessageType.PasInfoResponse;
                response.ieProxyList[0].Address = "127.0.0.1";
                response.ieProxyList[0].ServiceName = "a";
                response.ieOptionsList[0].Name = "Proxy_GroupSize";
                response.ieOptionsList[0].Value = "3";
                selection.savePasResponse(response);
                Assert.Equal("3", selection.getClientSetting("Proxy_GroupSize"));
            }
        }

        [Fact]
        public void CancelWhileProbingTheProxyStopsTheSearch()
        {
            var settings = new Settings { Proxies = new List<VtpSettings.Proxy> { Loopback("configured") } };
            var tunnel = new Tunnel();
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.vtp.client.Start(tunnel, null, out tunnel.Client, settings, null);
            object vtp = tunnel.Client;
            // _State is private and read by reflection. The poll cancels from inside Until while
            // the lock is held, so the state cannot move on between the check and Cancel; Cancel
            // re-enters the lock, which Monitor allows.
            FieldInfo state = typeof(VtpPrivate).GetField("_State", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(Until(() =>
            {
                if (!(state.GetValue(vtp) is StateProxyProbing))
                    return false;
                Cancel(tunnel);
                return true;
            }));
            // After Cancel the client is back in StateIdle instead of going on with the search.
            lock (cynotor.ng.synchronization)
                Assert.IsType<StateIdle>(state.GetValue(vtp));
        }

        [Fact]
        public void TunnelAsksThePasThroughTheEmergencyProxyThenConnects()
        {
            // Only an emergency proxy is configured, and the regular list is null; after
            // connecting, the regular list holds the vtpproxy record received through it.
            var settings = new Settings { Emergency = new List<VtpSettings.Proxy> { Loopback("emergency") } };
            Tunnel tunnel = Connect(settings, null);
            lock (cynotor.ng.synchronization)
                Assert.Equal("Address[127.0.0.1] ServiceName[vtpproxy]", settings.Proxies.Single().toString());
            Cancel(tunnel);
        }

        /// <summary>
        /// A tunnel through the enforced proxy with a session to "connectionserver", the TCP echo.
        /// </summary>
        static Tunnel ConnectionServerSession(out object session)
        {
            Tunnel tunnel = Connect(new Settings(), "127.0.0.1");
            lock (cynotor.ng.synchronization)
                Assert.True(cynotor.ng.connections.vtp.connectionserver.Start(tunnel.Client, tunnel, null, out session, null, null));
            Assert.True(Until(() => tunnel.SessionUp), tunnel.SessionFailure);
            return tunnel;
        }

        [Fact]
        public void TunnelConnectsThroughTheEnforcedProxyAndRelaysAConnectionServerChannelToTcp()
        {
            Tunnel tunnel = ConnectionServerSession(out object session);
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.vtp.connectionserver.Send(session, Encoding.ASCII.GetBytes("hello"));
            // Echoed bytes may come in several Data callbacks, so the accumulated list is compared
            // with what was sent.
            Assert.True(Until(() => Encoding.ASCII.GetString(tunnel.Data.ToArray()) == "hello"));

            // A session whose connection fails gives its channel back.
            object failing;
            lock (cynotor.ng.synchronization)
                Assert.True(cynotor.ng.connections.vtp.connectionserver.Start(tunnel.Client, tunnel, null, out failing, "127.0.0.1", SocketsTests.FreePort()));
            Assert.True(Until(() => tunnel.SessionFailure != null));
            lock (cynotor.ng.synchronization)
                Assert.Equal(ChannelInfo.StateEnum.STATE_FREE, ((VtpSession)failing).Channel.State);
            Cancel(tunnel);
        }

        [Fact]
        public void MediaChannelRelaysRtpToUdp()
        {
            Tunnel tunnel = Connect(new Settings(), "127.0.0.1");
            byte[] payload = Enumerable.Range(0, 160).Select(i => (byte)(i * 3)).ToArray();
            // A fixed and a variable payload size. The tunnel carries one byte of the sequence
            // number, which wraps after 255 packets; the rebuilt number goes on rising by one.
            foreach (int? payloadSize in new int?[] { 160, null })
            {
                object media;
                lock (cynotor.ng.synchronization)
                {
                    // Cleared under the lock so packets from the first pass do not count in the
                    // second.
                    tunnel.Rtp.Clear();
                    tunnel.Sequences.Clear();
                    // The UDP echo returns every packet it receives, so each Send comes back
                    // through the tunnel as RTP.
                    Assert.True(cynotor.ng.connections.vtp.media.Start(tunnel.Client, tunnel, null, out media, "127.0.0.1", _servers.UdpEcho.Port, 8, 160, payloadSize));
                }
                for (int i = 0; i < 300; i++)
                {
                    lock (cynotor.ng.synchronization)
                        cynotor.ng.connections.vtp.media.Send(media, payload);
                    Thread.Sleep(1);
                }
                // At least 260 of the 300 packets must return, which leaves room for some UDP loss
                // and still goes past the 255-packet wrap.
                Assert.True(Until(() => tunnel.Rtp.Count >= 260), tunnel.SessionFailure);
                lock (cynotor.ng.synchronization)
                {
                    Assert.Equal(payload, tunnel.Rtp[0]);
                    // A number that restarted at the wrap would be 255 or less; packet 300 carries
                    // the byte 300 mod 256 = 44, and it must still be rebuilt into the 260–300
                    // range.
                    Assert.InRange(tunnel.Sequences.Last(), 260, 300);
                }
            }
            Cancel(tunnel);
        }

        [Fact]
        public void WebGatewayDeliversTheBodyInChunksTheLastFinal()
        {
            Tunnel tunnel = Connect(new Settings(), "127.0.0.1");
            object web;
            lock (cynotor.ng.synchronization)
                Assert.True(cynotor.ng.connections.vtp.webgateway.Start(tunnel.Client, tunnel, null, out web, _servers.Url + "page"));
            // Waiting for the final chunk makes sure every chunk has arrived before the checks
            // below.
            Assert.True(Until(() => tunnel.Chunks.Any(c => c.final)), tunnel.SessionFailure);
            lock (cynotor.ng.synchronization)
            {
                // The chunks joined in order must equal the 10000-byte page exactly.
                Assert.Equal(_servers.Page, tunnel.Chunks.SelectMany(c => c.data).ToArray());
                int n = tunnel.Chunks.Count;
                Assert.True(n > 1);
                // For n chunks the expected flags are false n−1 times and then true once, so only
                // the last chunk may be final.
                Assert.Equal(Enumerable.Range(0, n).Select(i => i == n - 1), tunnel.Chunks.Select(c => c.final));
                // Nothing listens on port 1 on loopback; Start still returns true, and the failure
                // arrives later through IWebGateway.Failed.
                Assert.True(cynotor.ng.connections.vtp.webgateway.Start(tunnel.Client, tunnel, null, out web, "http://127.0.0.1:1/page"));
            }
            Assert.True(Until(() => tunnel.SessionFailure != null));
            Cancel(tunnel);
        }

        [Fact]
        public void CancelOfAConnectedTunnelEndsItsSessions()
        {
            Tunnel tunnel = ConnectionServerSession(out object session);
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.vtp.connectionserver.Send(session, new byte[] { 1 });
            // One echoed byte shows that the relayed connection is open end to end before the
            // cancel.
            Assert.True(Until(() => tunnel.Data.Count == 1));
            // OpenTcp counts echo connections from every test in the class, so it reaching 0 also
            // needs those from earlier tests to have closed.
            Cancel(tunnel);
            // The proxy sees the link end and closes the relayed connection.
            Assert.True(Framework.WaitFor(() => Volatile.Read(ref _servers.OpenTcp) == 0));
            // The tunnel drops its sessions without calling them back (VtpPrivate.sslDisconnected).
            lock (cynotor.ng.synchronization)
                Assert.Null(tunnel.SessionFailure);
        }
    }
}
