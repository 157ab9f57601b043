/*
 * Tests the socket layer over loopback: CynotorAsyncSocket as listener and client, its frame
 * parsers, the watchdog, the StringParser and the DNS callbacks. FreePort asks the OS for an
 * unused port. Frame builds the wire frame used to drive raw peers and parsers: a 4-byte
 * big-endian payload length, one type byte, then the payload. ParseInReads loads a parser class by
 * name with reflection, feeds it a byte stream in chunks of a chosen size and collects each frame
 * its Completed event reports. DnsAnswer implements IDns and sets one event from whichever
 * callback comes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Cynotor.Ng.Dns;
using Cynotor.Sockets;
using Cynotor.Sockets.Parsers;
using Xunit;

namespace Cynotor.Tests
{
    public class SocketsTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS pick a free port; the listener is stopped and only the
        /// number is returned, for the test to bind again.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static byte[] Frame(EMessageType type, byte[] payload)
        {
            // Five header bytes, then the payload; for the payload hello the header is 0, 0, 0, 5
            // and the type byte.
            byte[] frame = new byte[5 + payload.Length];
            // The length is written most significant byte first by shifting: 300 gives 0, 0, 1,
            // 44.
            frame[0] = (byte)(payload.Length >> 24);
            frame[1] = (byte)(payload.Length >> 16);
            frame[2] = (byte)(payload.Length >> 8);
            frame[3] = (byte)payload.Length;
            frame[4] = (byte)type;
            payload.CopyTo(frame, 5);
            return frame;
        }

        [Fact]
        public void ListenerAndClientExchangeFramedDataAndReportDisconnect()
        {
            Framework.EnsureStarted();
            var endPoint = new IPEndPoint(IPAddress.Loopback, FreePort());
            var atServer = new List<string>();
            var atClient = new List<string>();
            var serverDisconnect = new ManualResetEventSlim();
            CynotorAsyncConnection clientConnection = null;

            using (var server = new CynotorAsyncSocket(AsyncProtocol.CynotorAsync, 10000, null, false))
            using (var client = new CynotorAsyncSocket(AsyncProtocol.CynotorAsync, 10000, null, false))
            {
                // The server echoes each received frame back, prefixed with re:, through the
                // connection the event came on.
                server.DataRead += (s, e) =>
                {
                    string text = Encoding.ASCII.GetString(e.Buffer, 0, e.BytesReceived);
                    lock (atServer) atServer.Add(text);
                    e.UsedConnection.Write("re:" + text);
                };
                server.Disconnected += (s, e) => serverDisconnect.Set();
                // The client's connection object is only known once ConnectResult fires; the test
                // waits for it before writing.
                client.ConnectResult += (s, e) => clientConnection = e.UsedConnection;
                client.DataRead += (s, e) =>
                {
                    lock (atClient) atClient.Add(Encoding.ASCII.GetString(e.Buffer, 0, e.BytesReceived));
                };

                Assert.Equal(SocketError.Success, server.StartListening(endPoint));
                client.Connect(endPoint, 10000, null);
                Assert.True(Framework.WaitFor(() => clientConnection != null));

                // Two writes back to back may arrive in one read: the frames keep them apart.
                Assert.Equal(SocketError.Success, clientConnection.Write("first"));
                Assert.Equal(SocketError.Success, clientConnection.Write("second"));

                // Waiting for the client's second echo also means both server reads have happened,
                // so atServer is complete when it is checked.
                Assert.True(Framework.WaitFor(() => { lock (atClient) return atClient.Count == 2; }));
                Assert.Equal(new[] { "first", "second" }, atServer);
                Assert.Equal(new[] { "re:first", "re:second" }, atClient);

                // Ending the connection from the client side must raise Disconnected on the server
                // within five seconds.
                clientConnection.EndConnection();
                Assert.True(serverDisconnect.Wait(5000));
            }
        }

        [Fact]
        public void AStreamFasterThanItsReadsIsReadOnAShallowStack()
        {
            Framework.EnsureStarted();
            var endPoint = new IPEndPoint(IPAddress.Loopback, FreePort());
            // 64 << 20 is 67,108,864 bytes, sent as 64 writes of the 1 MiB block below.
            const long total = 64 << 20;
            long received = 0;
            int deepest = 0;
            using (var server = new CynotorAsyncSocket(AsyncProtocol.RawTcp, 10000, null, false))
            {
                server.DataRead += (s, e) =>
                {
                    // The final assertion bounds the deepest stack seen in any DataRead call to
                    // 100 frames, however many reads the 64 MiB take.
                    deepest = Math.Max(deepest, new StackTrace().FrameCount);
                    // The first reads are slow, so the rest waits in the socket and the next
                    // receives complete at once.
                    if (Interlocked.Add(ref received, e.BytesReceived) < 4 * 8192)
                        Thread.Sleep(200);
                };
                // The stream is raw TCP, so a plain TcpClient can write to it without framing.
                Assert.Equal(SocketError.Success, server.StartListening(endPoint));
                using (var peer = new TcpClient())
                {
                    peer.Connect(endPoint);
                    byte[] block = new byte[1 << 20];
                    for (long sent = 0; sent < total; sent += block.Length)
                        peer.GetStream().Write(block);
                    // Up to 30 seconds for all the bytes; the handler adds to received with
                    // Interlocked, so it is read with Interlocked too.
                    Assert.True(Framework.WaitFor(() => Interlocked.Read(ref received) == total, 30000));
                }
            }
            // The lower bound of 1 also shows that DataRead ran at all.
            Assert.InRange(deepest, 1, 100);
        }

        [Fact]
        public void WatchdogAnswersAndEndsASilentLink()
        {
            Framework.EnsureStarted();
            var endPoint = new IPEndPoint(IPAddress.Loopback, FreePort());
            SocketError? disconnectReason = null;

            using (var server = new CynotorAsyncSocket(AsyncProtocol.CynotorAsync, 1000, null, false))
            using (var peer = new TcpClient())
            {
                // LastSocketError from the Disconnected event is kept, to check why the link
                // ended.
                server.Disconnected += (s, e) => disconnectReason = e.LastSocketError;
                Assert.Equal(SocketError.Success, server.StartListening(endPoint));
                // A five-second receive timeout makes ReadExactly throw instead of hanging if a
                // frame never comes.
                peer.ReceiveTimeout = 5000;
                peer.Connect(endPoint);
                NetworkStream stream = peer.GetStream();
                byte[] header = new byte[5];

                // The listener starts the exchange: the first five bytes the peer reads must be an
                // empty WatchdogRequest frame, header only.
                stream.ReadExactly(header);
                Assert.Equal(Frame(EMessageType.WatchdogRequest, new byte[0]), header);

                // Answer the link test and ask one of our own.
                stream.Write(Frame(EMessageType.WatchdogResponse, new byte[0]).Concat(Frame(EMessageType.WatchdogRequest, new byte[0])).ToArray());
                // The server must answer the peer's own request with an empty WatchdogResponse.
                stream.ReadExactly(header);
                Assert.Equal(Frame(EMessageType.WatchdogResponse, new byte[0]), header);

                // Answered, so the next tick sends a new link test; left unanswered, it ends the link.
                stream.ReadExactly(header);
                Assert.Equal(Frame(EMessageType.WatchdogRequest, new byte[0]), header);
                // The peer leaves this request unanswered, and the server must then disconnect
                // with TimedOut.
                Assert.True(Framework.WaitFor(() => disconnectReason != null));
                Assert.Equal(SocketError.TimedOut, disconnectReason);
            }
        }

        /// <summary>
        /// Feeds the stream to a fresh parser in reads of the given size and returns the frames.
        /// </summary>
        static List<(EMessageType Type, string Text)> ParseInReads(string parserName, byte[] stream, int readSize)
        {
            // The parser is looked up by full name in the socket assembly, with true making
            // GetType throw if it is missing; the parser and its event args are used only through
            // reflection here.
            Type parserType = typeof(CynotorAsyncSocket).Assembly.GetType("Cynotor.Sockets.Parsers." + parserName, true);
            object parser = Activator.CreateInstance(parserType);
            var frames = new List<(EMessageType, string)>();
            // A plain EventHandler<EventArgs> that reads Buffer, Size and MessageType by property
            // name, so it works with whatever args type the parser raises; an empty frame becomes
            // the empty string.
            EventHandler<EventArgs> onFrame = (s, e) =>
            {
                Type args = e.GetType();
                var buffer = (byte[])args.GetProperty("Buffer").GetValue(e);
                int size = (int)args.GetProperty("Size").GetValue(e);
                frames.Add(((EMessageType)args.GetProperty("MessageType").GetValue(e), size == 0 ? "" : Encoding.ASCII.GetString(buffer, 0, size)));
            };
            EventInfo completed = parserType.GetEvent("Completed");
            // The handler is rebuilt as a delegate of the event's own handler type, from the same
            // target and method.
            completed.AddEventHandler(parser, Delegate.CreateDelegate(completed.EventHandlerType, onFrame.Target, onFrame.Method));
            MethodInfo parse = parserType.GetMethod("Parse");

            // Each chunk is a copy of up to readSize bytes, the last one possibly shorter, and
            // Parse must accept every chunk.
            for (int offset = 0; offset < stream.Length; offset += readSize)
            {
                byte[] read = stream.Skip(offset).Take(readSize).ToArray();
                Assert.True((bool)parse.Invoke(parser, new object[] { read, read.Length }));
            }
            return frames;
        }

        /// <summary>
        /// 9000 bytes, so with reads of 7 this payload alone spans more than 1,200 chunks.
        /// </summary>
        static readonly string Long = new string('L', 9000);

        [Fact]
        public void CynotorProtocolParsesSplitAndJoinedFrames()
        {
            // Empty control frames are mixed with data frames, so the parser must report
            // zero-length frames and change type from one frame to the next.
            byte[] stream = new[]
            {
                Frame(EMessageType.WatchdogRequest, new byte[0]),
                Frame(EMessageType.Data, Encoding.ASCII.GetBytes("hello")),
                Frame(EMessageType.Data, Encoding.ASCII.GetBytes(Long)),
                Frame(EMessageType.DisableWatchdog, new byte[0]),
                Frame(EMessageType.Data, Encoding.ASCII.GetBytes("x")),
            }.SelectMany(f => f).ToArray();
            var expected = new List<(EMessageType, string)>
            {
                (EMessageType.WatchdogRequest, ""), (EMessageType.Data, "hello"), (EMessageType.Data, Long),
                (EMessageType.DisableWatchdog, ""), (EMessageType.Data, "x"),
            };

            // Reads of 1 byte split every header, reads of 7 cut frames at shifting points, and
            // one read of the whole stream joins all frames; each must give the same list.
            foreach (int readSize in new[] { 1, 7, stream.Length })
                Assert.Equal(expected, ParseInReads("CynotorProtocol", stream, readSize));
        }

        [Fact]
        public void OldCynotorProtocolParsesSplitAndJoinedFrames()
        {
            // Dropping index 4, the type byte, leaves the older frame layout: a 4-byte length,
            // then the payload.
            byte[] stream = new[] { "hello", Long, "x" }
                .SelectMany(text => Frame(EMessageType.Data, Encoding.ASCII.GetBytes(text)).Where((b, i) => i != 4))
                .ToArray();
            // Frames in the older layout carry no type and are reported as Data.
            var expected = new List<(EMessageType, string)> { (EMessageType.Data, "hello"), (EMessageType.Data, Long), (EMessageType.Data, "x") };

            foreach (int readSize in new[] { 1, 7, stream.Length })
                Assert.Equal(expected, ParseInReads("OldCynotorProtocol", stream, readSize));
        }

        [Fact]
        public void StringParserSplitsLines()
        {
            var parser = new StringParser();
            var lines = new List<string>();
            parser.StringReceived += (s, e) => lines.Add(e.sResult);

            // The line end is split across reads: de ends one read with \r and the next starts
            // with \n, yet de is reported once and without the \r.
            foreach (string read in new[] { "ab", "c\r\nde\r", "\nf", "g\r\n" })
                parser.Parse(Encoding.ASCII.GetBytes(read), read.Length);

            // A line is reported only when its end arrives, so ab and c join into abc.
            Assert.Equal(new[] { "abc", "de", "fg" }, lines);

            // Built with "\n" and two flags set; it shares the lines list, so its result is taken
            // with Last.
            var unicode = new StringParser("\n", true, true);
            unicode.StringReceived += (s, e) => lines.Add(e.sResult);
            byte[] bytes = Encoding.Unicode.GetBytes("h\u00e9\n");
            // UTF-16 uses two bytes per character here, six in all; the first read stops after
            // three bytes, halfway through the é, and the parser must still join it.
            unicode.Parse(bytes, 3);
            unicode.Parse(bytes.Skip(3).ToArray(), bytes.Length - 3);
            Assert.Equal("h\u00e9", lines.Last());
        }

        class DnsAnswer : IDns
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public List<IPAddress> Addresses;
            public List<string> Names;
            public bool Failed;

            /// <summary>
            /// Each callback stores its result and sets Done, so a test waits on Done however the
            /// lookup ends.
            /// </summary>
            public void HostResolved(List<IPAddress> Addresses, object UserRef) { this.Addresses = Addresses; Done.Set(); }
            public void Results(List<string> Results, object UserRef) { Names = Results; Done.Set(); }
            /// <summary>
            /// Implemented explicitly because the class already has a field named Failed.
            /// </summary>
            void IDns.Failed(object UserRef) { Failed = true; Done.Set(); }
        }

        [Fact]
        public void DnsResolvesLocalhostToLoopback()
        {
            Framework.EnsureStarted();
            var answer = new DnsAnswer();
            // The request handle from the out parameter is discarded; the answer arrives through
            // the IDns callbacks.
            cynotor.ng.dns.ResolveHost("localhost", null, answer, out DnsRequest _);
            Assert.True(answer.Done.Wait(10000));
            Assert.NotEmpty(answer.Addresses);
            // Every address returned for localhost must be a loopback address.
            Assert.All(answer.Addresses, a => Assert.True(IPAddress.IsLoopback(a)));
        }

        [Fact]
        public void DnsResolvesLoopbackAddressToName()
        {
            Framework.EnsureStarted();
            var answer = new DnsAnswer();
            cynotor.ng.dns.ResolveIpToHost(IPAddress.Loopback, null, answer, out DnsRequest _);
            Assert.True(answer.Done.Wait(10000));
            // Reverse lookup of the loopback address must return exactly one non-empty name.
            Assert.False(string.IsNullOrEmpty(Assert.Single(answer.Names)));
        }

        [Fact]
        public void DnsUnresolvableNameFails()
        {
            Framework.EnsureStarted();
            var answer = new DnsAnswer();
            // .invalid is a reserved top-level name that does not resolve, so the Failed callback
            // must come; the wait here is longer than in the other lookups.
            cynotor.ng.dns.ResolveHost("no-such-host.invalid", null, answer, out DnsRequest _);
            Assert.True(answer.Done.Wait(30000));
            Assert.True(answer.Failed);
        }
    }
}
