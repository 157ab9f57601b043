/*
 * Tests the transport clients in Cynotor.Ng.Connections against peers built in the test: a TLS
 * client speaking framed data to an SslStream server, UDP against a UdpClient, HTTP GET and POST
 * against HttpListener and raw TCP servers, and the URL that AutoLogin builds. Calls into
 * cynotor.ng, and reads of the fields its callbacks set, are made while holding
 * cynotor.ng.synchronization. Each small user class implements one callback interface and records
 * what it is told, and the tests poll those fields with Framework.WaitFor. ReadFrame and
 * WriteFrame handle the 5-byte frame header on the TLS stream, and TransportTestMessage is the
 * message posted and echoed in the POST test.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Http.Client.Get;
using Cynotor.Ng.Connections.Http.Client.Post;
using Cynotor.Ng.Connections.Udp;
using Cynotor.Ng.Messaging;
using Xunit;

namespace Cynotor.Tests
{
    /// <summary>
    /// A message type with a single string element, used as the POST body and as the reply.
    /// </summary>
    public class TransportTestMessage : CMessage
    {
        public class Text : CIE
        {
            public CStringField sText = new CStringField();
        }

        public Text ieText = new Text();
    }

    public class TransportTests
    {
        /// <summary>
        /// Reads the 5-byte header, takes the payload length as a big-endian int from its first
        /// four bytes and the type from the fifth, then reads exactly that many payload bytes.
        /// </summary>
        static (int type, byte[] payload) ReadFrame(Stream stream)
        {
            byte[] header = new byte[5];
            stream.ReadExactly(header, 0, 5);
            byte[] payload = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
            stream.ReadExactly(payload, 0, payload.Length);
            return (header[4], payload);
        }

        /// <summary>
        /// The mirror of ReadFrame; Flush sends the frame through the TLS stream at once.
        /// </summary>
        static void WriteFrame(Stream stream, DataProtocolHeader.EMessageType type, byte[] payload)
        {
            byte[] header = new byte[5];
            BinaryPrimitives.WriteInt32BigEndian(header, payload.Length);
            header[4] = (byte)type;
            stream.Write(header);
            stream.Write(payload);
            stream.Flush();
        }

        /// <summary>
        /// A short-lived RSA 2048 certificate for localhost, valid from five minutes ago until one
        /// hour ahead, so small clock differences do not matter. The returned copy is loaded from a
        /// PFX export, and the original and its key object are disposed here.
        /// </summary>
        static X509Certificate2 SelfSigned()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddHours(1)))
                    return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
            }
        }

        /// <summary>
        /// Records what the TLS client reports; Success hands back this object as the connection
        /// interface, so Data and Stopped for the new connection come here as well.
        /// </summary>
        class SslUser : Cynotor.Ng.Connections.Ssl.IClient, IConnection
        {
            public object Connection;
            public object Reference;
            public string Failure;
            public string Stop;
            public readonly List<string> Received = new List<string>();
            public void Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
            {
                Connection = systemReferenceConnection;
                Reference = clientReferenceClient;
                interfaceConnection = this;
            }
            public void Failed(object systemReferenceClient, object clientReferenceClient, string description) { Failure = description; Reference = clientReferenceClient; }
            public void Data(object systemReference, object clientReference, byte[] data, int offset, int count) { Received.Add(Encoding.ASCII.GetString(data, offset, count)); }
            public void Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason) { Stop = abnormalReason; }
        }

        [Fact]
        public void SslClientCarriesFramedDataAndHandsOnItsReference()
        {
            Framework.EnsureStarted();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var user = new SslUser();
            // Started with the reference trusting and the flag true; the second client below
            // passes false and fails against the self-signed certificate.
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.ssl.client.Start(user, "trusting", out _, "127.0.0.1", port, DataProtocol.Cynotor, true, "test", "");
            using (X509Certificate2 certificate = SelfSigned())
            {
                using (TcpClient peer = listener.AcceptTcpClient())
                using (var tls = new SslStream(peer.GetStream()))
                {
                    // The server side of the handshake uses the self-signed certificate; reads
                    // time out after 15 seconds instead of blocking the test.
                    tls.AuthenticateAsServer(certificate);
                    tls.ReadTimeout = 15000;
                    // The client's first frame must have type 1, and it is answered with an empty
                    // WatchdogResponse before data is exchanged.
                    Assert.Equal(1, ReadFrame(tls).type);
                    WriteFrame(tls, DataProtocolHeader.EMessageType.WatchdogResponse, new byte[0]);

                    WriteFrame(tls, DataProtocolHeader.EMessageType.Data, Encoding.ASCII.GetBytes("ping"));
                    // If the client has set a Failure text, it is shown when the wait fails.
                    Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.Received.Contains("ping"); }), user.Failure);
                    lock (cynotor.ng.synchronization)
                    {
                        Assert.Equal("trusting", user.Reference);
                        // Sending goes through the connection object that Success handed out, not
                        // through the user.
                        cynotor.ng.connections.ssl.connection.Send(user.Connection, Encoding.ASCII.GetBytes("pong"));
                    }
                    var data = ReadFrame(tls);
                    // The payload arrives framed with type 3.
                    Assert.Equal((3, "pong"), (data.type, Encoding.ASCII.GetString(data.payload)));

                    // A frame of an unknown type stops the connection, and the owner is told.
                    WriteFrame(tls, (DataProtocolHeader.EMessageType)99, new byte[0]);
                    // A frame of type 99 must stop the connection with the reason text Stopped.
                    Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.Stop != null; }));
                    Assert.Equal("Stopped", user.Stop);
                    lock (cynotor.ng.synchronization)
                        cynotor.ng.connections.ssl.connection.Cancel(user.Connection);
                }

                // A client that trusts no self-signed certificate fails, with its reference.
                var refusing = new SslUser();
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.ssl.client.Start(refusing, "refusing", out _, "127.0.0.1", port, DataProtocol.Cynotor, false, "test", "");
                using (TcpClient peer = listener.AcceptTcpClient())
                using (var tls = new SslStream(peer.GetStream()))
                {
                    // The client rejects the certificate, so the server handshake fails with an
                    // IOException, which is ignored; only the client's report is checked.
                    try { tls.AuthenticateAsServer(certificate); } catch (IOException) { }
                    Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return refusing.Failure != null; }));
                    lock (cynotor.ng.synchronization)
                        Assert.Equal(("refusing", null), (refusing.Reference, refusing.Connection));
                }
            }
            // The listener served both clients, one accepted connection each.
            listener.Stop();
        }

        /// <summary>
        /// Tracks the up or down state and the text of every datagram.
        /// </summary>
        class UdpUser : IUdp
        {
            public bool IsUp;
            public readonly List<string> Received = new List<string>();
            public void Up(object systemReference, object clientReference) { IsUp = true; }
            public void Down(object systemReference, object clientReference, string reason) { IsUp = false; }
            public void Data(object systemReference, object clientReference, byte[] data, int count) { Received.Add(Encoding.ASCII.GetString(data, 0, count)); }
        }

        [Fact]
        public void UdpSendsAndReceives()
        {
            Framework.EnsureStarted();
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                peer.Client.ReceiveTimeout = 5000;
                var user = new UdpUser();
                object udp;
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.udp.Start(user, null, out udp, "127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint).Port);
                Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.IsUp; }));
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.udp.Send(udp, Encoding.ASCII.GetBytes("ping!"), 4);
                IPEndPoint from = null;
                Assert.Equal("ping", Encoding.ASCII.GetString(peer.Receive(ref from)));
                // Replying to the address the datagram came from reaches the client's socket.
                peer.Send(Encoding.ASCII.GetBytes("pong"), 4, from);
                Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.Received.Contains("pong"); }));
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.udp.Cancel(ref udp);
                // Cancel takes the handle by ref and clears it.
                Assert.Null(udp);
            }
        }

        /// <summary>
        /// An HttpListener on a free loopback port that answers one request with the handler.
        /// </summary>
        static Task ServeOnce(out string url, Action<HttpListenerContext, byte[]> handler)
        {
            // The port is found by briefly binding a TcpListener to port 0; HttpListener then
            // listens on that port with a prefix for the whole root path.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The task answers one request only: it reads the whole request body, gives it to the
            // handler and closes the response. It closes the listener even if the handler throws,
            // so a failed assertion in the handler comes out when the test waits on the task.
            return Task.Run(async () =>
            {
                try
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    handler(context, body.ToArray());
                    context.Response.Close();
                }
                finally
                {
                    listener.Close();
                }
            });
        }

        /// <summary>
        /// A server on a free loopback port that answers one request with an error status and
        /// "Connection: close". The task's result tells whether the client then closed the
        /// connection.
        /// </summary>
        static Task<bool> AnswerAnErrorOnce(out string url)
        {
            // Plain TCP rather than HttpListener, so the test can see whether the client closes
            // the connection.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            return Task.Run(() =>
            {
                try
                {
                    using (TcpClient peer = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = peer.GetStream();
                        stream.ReadTimeout = 5000;
                        byte[] buffer = new byte[8192];
                        // One read takes the request, up to 8192 bytes, and the answer is written
                        // without looking at it.
                        stream.Read(buffer);
                        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 500 Server Error\r\nContent-Length: 5\r\nConnection: close\r\n\r\nerror"));
                        try
                        {
                            // Reading until the stream returns 0 means the client closed its side,
                            // giving true; a read timeout after five seconds or a reset throws
                            // IOException, giving false.
                            while (stream.Read(buffer) > 0) { }
                            return true;
                        }
                        catch (IOException)
                        {
                            return false;
                        }
                    }
                }
                finally
                {
                    listener.Stop();
                }
            });
        }

        /// <summary>
        /// Sets the content type and exact length before writing the body.
        /// </summary>
        static void Answer(HttpListenerContext context, string contentType, byte[] body)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body);
        }

        /// <summary>
        /// Stores the content on success or the reason on failure.
        /// </summary>
        class GetUser : IHttpGet
        {
            public byte[] Content;
            public string Failure;
            public void IHttpGet_Success(object systemRefHttpGet, object clientReference, byte[] contentResponse, WebHeaderCollection responseHeaders) { Content = contentResponse; }
            public void IHttpGet_Fail(object systemRefHttpGet, object clientReference, string failReason) { Failure = failReason; }
        }

        [Fact]
        public void HttpGetFetchesAPage()
        {
            Framework.EnsureStarted();
            Task server = ServeOnce(out string url, (context, body) =>
            {
                Assert.Equal("GET", context.Request.HttpMethod);
                Answer(context, "text/html", Encoding.UTF8.GetBytes("<html>hello</html>"));
            });
            var user = new GetUser();
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.http.client.get.Start(user, null, out _, url + "page.html");
            // Waiting for either field lets a failure show up through the Null check on Failure
            // instead of as a timeout.
            Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.Content != null || user.Failure != null; }));
            Assert.Null(user.Failure);
            Assert.Equal("<html>hello</html>", Encoding.UTF8.GetString(user.Content));
            // Waiting on the server task also surfaces any assertion that failed inside the
            // handler.
            Assert.True(server.Wait(5000));

            // An error status fails, and the response and its connection are closed.
            Task<bool> closed = AnswerAnErrorOnce(out url);
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.http.client.get.Start(user, null, out _, url);
            Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.Failure != null; }));
            // Result blocks until the server task ends, and it is true only if the client closed
            // the connection after the error.
            Assert.True(closed.Result);
        }

        /// <summary>
        /// Implements both the typed and the raw-bytes POST interfaces; in the tests below, a
        /// message post fills Message and a form post fills Content.
        /// </summary>
        class PostUser : IHttpPost<TransportTestMessage>, IHttpPost
        {
            public TransportTestMessage Message;
            public byte[] Content;
            public string Failure;
            public void IHttpPost_Success(object systemRefHttpPost, object clientReference, TransportTestMessage response, WebHeaderCollection responseHeaders) { Message = response; }
            public void IHttpPost_Success(object systemRefHttpPost, object clientReference, byte[] contentResponse, WebHeaderCollection responseHeaders) { Content = contentResponse; }
            public void IHttpPost_Fail(object systemRefHttpPost, object clientReference, string failReason) { Failure = failReason; }
        }

        [Fact]
        public void HttpPostSendsAMessageAndAForm()
        {
            Framework.EnsureStarted();
            Task server = ServeOnce(out string url, (context, body) =>
            {
                Assert.Equal("application/cynotor", context.Request.ContentType);
                byte[] reply;
                // The message classes are used under the library's lock, here on the server task's
                // thread as well.
                lock (cynotor.ng.synchronization)
                {
                    var request = new TransportTestMessage();
                    Assert.True(request.Decode(body, body.Length));
                    var response = new TransportTestMessage();
                    response.ieText.Present = true;
                    // The reply echoes the request text with echo in front.
                    response.ieText.sText = "echo " + (string)request.ieText.sText;
                    response.Encode();
                    // The reply is the first EncodedBufferSize bytes of the encoded buffer.
                    reply = new byte[response.EncodedBufferSize];
                    Array.Copy(response.EncodedBuffer, reply, reply.Length);
                }
                // The body arrives in two parts.
                context.Response.ContentType = "application/cynotor";
                context.Response.ContentLength64 = reply.Length;
                // Ten bytes are flushed first, then a 200 ms pause comes before the rest, so the
                // client must assemble the body from more than one read.
                context.Response.OutputStream.Write(reply, 0, 10);
                context.Response.OutputStream.Flush();
                Thread.Sleep(200);
                context.Response.OutputStream.Write(reply, 10, reply.Length - 10);
            });
            var user = new PostUser();
            lock (cynotor.ng.synchronization)
            {
                var message = new TransportTestMessage();
                message.ieText.Present = true;
                message.ieText.sText = "hello";
                // The message overload posts an encoded message, and the server checks that its
                // content type is application/cynotor.
                cynotor.ng.connections.http.client.post.Start(user, null, url, message);
            }
            Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.Message != null || user.Failure != null; }));
            Assert.Null(user.Failure);
            Assert.Equal("echo hello", (string)user.Message.ieText.sText);
            Assert.True(server.Wait(5000));

            server = ServeOnce(out url, (context, body) =>
            {
                Assert.StartsWith("application/x-www-form-urlencoded", context.Request.ContentType);
                Answer(context, "text/plain", Encoding.ASCII.GetBytes("got " + Encoding.ASCII.GetString(body)));
            });
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.http.client.post.Start(user, null, url, new Dictionary<string, string> { { "a", "1" }, { "b", "x y" } });
            Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.Content != null || user.Failure != null; }));
            Assert.Null(user.Failure);
            Assert.Equal("got a=1&b=x+y", Encoding.ASCII.GetString(user.Content));
            Assert.True(server.Wait(5000));

            // A body without a length (chunked) comes back byte for byte.
            byte[] binary = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            server = ServeOnce(out url, (context, body) => context.Response.OutputStream.Write(binary));
            lock (cynotor.ng.synchronization)
            {
                // Content is cleared because the same user still holds the previous answer, which
                // the wait would otherwise see at once.
                user.Content = null;
                cynotor.ng.connections.http.client.post.Start(user, null, url, new Dictionary<string, string>());
            }
            Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.Content != null || user.Failure != null; }));
            Assert.Equal(binary, user.Content);
            Assert.True(server.Wait(5000));

            // An error status fails, and the response and its connection are closed.
            Task<bool> closed = AnswerAnErrorOnce(out url);
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.http.client.post.Start(user, null, url, new Dictionary<string, string>());
            // Failure is still null here, since every earlier post in this test succeeded, so this
            // wait sees only the error status.
            Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.Failure != null; }));
            Assert.True(closed.Result);
        }

        static string Hash(string text)
        {
            // MD5 of the ASCII text; its first 8 bytes are read as a big-endian unsigned long and
            // printed as lowercase hex. Leading zeros are dropped, so a hash starting 0a gives a
            // string that starts with a and is shorter than 16 characters.
            return BinaryPrimitives.ReadUInt64BigEndian(MD5.HashData(Encoding.ASCII.GetBytes(text))).ToString("x");
        }

        [Fact]
        public void AutoLoginBuildsTheUrlFromTheNonce()
        {
            Framework.EnsureStarted();
            Task server = ServeOnce(out string url, (context, body) =>
            {
                Assert.Equal("POST", context.Request.HttpMethod);
                // AutoLogin first posts the product number and the user name as given.
                Assert.Equal("productnr=7&user=Alice", Encoding.UTF8.GetString(body));
                // The second element of this reply is the value that appears as nonce in the
                // expected URL below.
                Answer(context, "text/plain", Encoding.ASCII.GetBytes("[1,\"0123456789abcdef\"]\n"));
            });
            string passwordHash = "5f933566e6a228758725650790720349";
            var autoLogin = new Cynotor.Ng.Connections.AutoLogin.AutoLogin("Alice", passwordHash, 7);
            // BaseUrl points at the local server; the nonce request goes there, and the final URL
            // is built on it.
            autoLogin.BaseUrl = url + "autologin/";
            Cynotor.Ng.Connections.AutoLogin.AutoLogin.AutoLoginEventArgs result = null;
            autoLogin.AutoLoginCompleted += (sender, e) => result = e;
            lock (cynotor.ng.synchronization)
                autoLogin.Start();
            Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return result != null; }));
            Assert.Null(result.Exception);
            // The user hash is taken of the lowercased name, while the post above sends the name
            // unchanged.
            string userHash = Hash("alice");
            // The id hashes the nonce, the user hash and the password hash joined by dashes, with
            // the nonce again at the end.
            string id = Hash("0123456789abcdef-" + userHash + "-" + passwordHash + "-0123456789abcdef");
            // The finished URL carries nonce, id, user hash and product number as query parameters
            // on BaseUrl.
            Assert.Equal(url + "autologin/?nonce=0123456789abcdef&id=" + id + "&hash=" + userHash + "&productnr=7", result.AutoLoginUrl);
            Assert.True(server.Wait(5000));
        }
    }
}
