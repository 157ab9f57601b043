/*
 * Exercises the running framework end to end: startup identity and log files, trace and log
 * output, timers, the thread pool, lock-aware async starts, AsyncResult completion, the blocking
 * queue, the TCP client's framed protocol, network tracing and ordered shutdown. Tests call
 * Framework.EnsureStarted first and make framework calls inside lock(cynotor.ng.synchronization)
 * or Synchronization.Lock(). Checks on file contents or callback results poll through
 * Framework.WaitFor rather than reading once. The socket tests accept the framework's connection
 * on a loopback listener and speak the wire format through ReadFrame and WriteFrame. The shutdown
 * test sits in its own collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Cynotor.Ng;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Stoppable;
using Cynotor.Ng.TimersV2;
using Cynotor.Queues;
using Xunit;

namespace Cynotor.Tests
{
    public class RuntimeTests
    {
        [Fact]
        public void InitGivesTheApplicationIdentityAndLogsTheStart()
        {
            Framework.EnsureStarted();
            Assert.Equal(Framework.Name, cynotor.ng.ApplicationName);
            Assert.Equal("1.02 build 003", cynotor.ng.ApplicationVersion);
            string log = cynotor.ng.logtrace.LogFilename;
            // The log path is expected to end in the application name followed by "[1].log".
            Assert.EndsWith(Framework.Name + "[1].log", log);
            Assert.True(Framework.WaitFor(() => Framework.ReadShared(log).Contains("C# NG Framework started")));
        }

        [Fact]
        public void TraceAndLogLinesReachTheirFiles()
        {
            Framework.EnsureStarted();
            // A fresh GUID in each line means text left in the shared files by earlier tests or
            // runs cannot satisfy the wait.
            string marker = Guid.NewGuid().ToString();
            cynotor.ng.logtrace.Trace("trace {0}", marker);
            cynotor.ng.logtrace.Log("log {0}", marker);
            Assert.True(Framework.WaitFor(() => Framework.ReadShared(cynotor.ng.logtrace.TraceFilename).Contains("trace " + marker)));
            Assert.True(Framework.WaitFor(() => Framework.ReadShared(cynotor.ng.logtrace.LogFilename).Contains("log " + marker)));
        }

        /// <summary>
        /// Counts expiries with Interlocked, so increments stay atomic whichever thread delivers
        /// the callback.
        /// </summary>
        class Expiries : ITimers
        {
            public int Count;
            public void Expired(object SystemReference, object ClientReference) { Interlocked.Increment(ref Count); }
        }

        [Fact]
        public void TimersFireOnceRepeatOrNotWhenCancelled()
        {
            Framework.EnsureStarted();
            var once = new Expiries();
            var repeating = new Expiries();
            var cancelled = new Expiries();
            object onceRef, repeatingRef, cancelledRef;
            // All three starts and the cancel happen while the framework lock is held.
            lock (cynotor.ng.synchronization)
            {
                cynotor.ng.timersv2.Start(50, once, null, out onceRef);
                // The overload taking true starts a repeating timer, which the test expects to
                // fire at least three times.
                cynotor.ng.timersv2.Start(50, true, repeating, null, out repeatingRef);
                cynotor.ng.timersv2.Start(100, cancelled, null, out cancelledRef);
                cynotor.ng.timersv2.Cancel(ref cancelledRef);
            }
            Assert.True(Framework.WaitFor(() => repeating.Count >= 3));
            lock (cynotor.ng.synchronization)
                cynotor.ng.timersv2.Cancel(repeatingRef);
            // After the repeating timer is cancelled, the 200 ms pause gives any extra expiry of
            // the one-shot or cancelled timer time to show before the counts are checked.
            Thread.Sleep(200);
            Assert.Equal(1, once.Count);
            Assert.Equal(0, cancelled.Count);
            Assert.Null(cancelledRef);
        }

        [Fact]
        public void ThreadPoolRunsTheWorkerOnAPoolThread()
        {
            Framework.EnsureStarted();
            // worker starts equal to caller, so a worker that never ran fails the NotEqual check
            // as well as the wait.
            int caller = Environment.CurrentManagedThreadId, worker = caller;
            var done = new ManualResetEventSlim();
            lock (cynotor.ng.synchronization)
                cynotor.ng.threadpool.StartThread("worker", () => { worker = Environment.CurrentManagedThreadId; done.Set(); });
            Assert.True(done.Wait(5000));
            Assert.NotEqual(caller, worker);
        }

        [Fact]
        public void AsyncStartWaitsForTheLock()
        {
            Framework.EnsureStarted();
            var ran = new ManualResetEventSlim();
            bool lockedInside = false;
            // While this lock is held, the Async.Start delegate is expected not to run within 200
            // ms. It runs once the using block releases the lock, and it must see the lock held
            // when it does.
            using (Synchronization.Lock())
            {
                Assert.True(Synchronization.IsLocked);
                Async.Start("async", () => { lockedInside = Synchronization.IsLocked; ran.Set(); });
                Assert.False(ran.Wait(200));
            }
            Assert.True(ran.Wait(5000));
            Assert.True(lockedInside);
        }

        /// <summary>
        /// Exposes the protected Success and Failed calls so pool threads can complete each
        /// operation.
        /// </summary>
        class Operation : AsyncResult
        {
            public void Succeed() { Success(); }
            public void Fail(string reason) { Failed(false, reason); }
        }

        [Fact]
        public void AsyncResultReportsSuccessAndFailure()
        {
            Framework.EnsureStarted();
            var ok = new Operation();
            var failed = new Operation();
            AsyncResultEventArgs okArgs = null, failedArgs = null;
            using (Synchronization.Lock())
            {
                ok.Finished += (s, e) => okArgs = e ?? new AsyncResultEventArgs();
                failed.Finished += (s, e) => failedArgs = e ?? new AsyncResultEventArgs();
                cynotor.ng.threadpool.StartThread("succeed", () => ok.Succeed());
                cynotor.ng.threadpool.StartThread("fail", () => failed.Fail("no route"));
                // EndAndIsSuccessful is called with the lock still held. The test expects true for
                // the operation that succeeded and false for the one that failed on its pool
                // thread.
                Assert.True(ok.EndAndIsSuccessful());
                Assert.False(failed.EndAndIsSuccessful());
            }
            Assert.Equal("no route", failed.Description);
            // Finished handlers are polled for rather than assumed to have run when
            // EndAndIsSuccessful returns.
            Assert.True(Framework.WaitFor(() => okArgs != null && failedArgs != null));
            // A successful result is expected to carry the description "Ok". A failed one keeps
            // the reason given to Failed.
            Assert.Equal((true, "Ok"), (okArgs.success, okArgs.description));
            Assert.Equal((false, "no route"), (failedArgs.success, failedArgs.description));
        }

        [Fact]
        public void CynotorQueueReadTimesOutThenReadsThenEnds()
        {
            var queue = new CynotorQueue<string>(4);
            // An empty queue read with a 50 ms timeout gives eTimeout. A write from another thread
            // after 50 ms then satisfies a read with a 5000 ms timeout.
            Assert.Equal(EReadResult.eTimeout, queue.Read(out string item, 50));
            new Thread(() => { Thread.Sleep(50); queue.Write("x"); }).Start();
            Assert.Equal(EReadResult.eOk, queue.Read(out item, 5000));
            Assert.Equal("x", item);
            // After SignalEnd, a read on the empty queue is expected to return eShutdown rather
            // than wait out its timeout.
            queue.SignalEnd();
            Assert.Equal(EReadResult.eShutdown, queue.Read(out item, 5000));
        }

        /// <summary>
        /// Reads one Cynotor frame: 4-byte big-endian length, type byte, payload.
        /// </summary>
        static (byte type, byte[] payload) ReadFrame(Stream stream)
        {
            byte[] header = ReadExactly(stream, 5);
            // The first four header bytes form the payload length, high byte first, for example 00
            // 00 01 02 gives 258. The fifth byte is the message type.
            int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            return (header[4], ReadExactly(stream, length));
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            // Stream.ReadExactly throws EndOfStreamException if the peer closes early. On a
            // NetworkStream with ReadTimeout set, a silent peer ends in an IOException instead of
            // a hang.
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        static void WriteFrame(Stream stream, DataProtocolHeader.EMessageType type, byte[] payload)
        {
            // Each shift keeps one byte of the length after the byte cast, so a 4-byte payload
            // like "ping" gets the header 00 00 00 04 followed by the type byte.
            stream.Write(new byte[] { (byte)(payload.Length >> 24), (byte)(payload.Length >> 16), (byte)(payload.Length >> 8), (byte)payload.Length, (byte)type });
            stream.Write(payload);
        }

        /// <summary>
        /// Serves as both the client callback and the per-connection callback. Success saves the
        /// framework's connection reference for Send and Cancel and returns this object as the
        /// IConnection. Data appends ASCII text to Received, which the test reads under the
        /// framework lock.
        /// </summary>
        class TcpUser : Cynotor.Ng.Connections.Tcp.IClient, IConnection
        {
            public object Connection;
            public readonly List<string> Received = new List<string>();
            public void Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
            {
                Connection = systemReferenceConnection;
                interfaceConnection = this;
            }
            public void Failed(object systemReferenceClient, object clientReferenceClient, string description) { }
            public void Data(object systemReference, object clientReference, byte[] data, int offset, int count) { Received.Add(Encoding.ASCII.GetString(data, offset, count)); }
            public void Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason) { }
        }

        [Fact]
        public void TcpClientSpeaksTheFraming()
        {
            Framework.EnsureStarted();
            // Port 0 lets the OS pick a free port, read back from LocalEndpoint when starting the
            // client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var user = new TcpUser();
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.client.Start(user, null, out _, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, DataProtocol.Cynotor, "test");
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                NetworkStream stream = peer.GetStream();
                stream.ReadTimeout = 5000;
                // The client opens with a watchdog request, switches the watchdog off and asks
                // whether this end supports identification.
                Assert.Equal(1, ReadFrame(stream).type);
                Assert.Equal(4, ReadFrame(stream).type);
                Assert.Equal(5, ReadFrame(stream).type);
                // An empty IdentificationTestResponse answers the client's query. The client then
                // sends a type 7 identification frame whose decoded application name must equal
                // Framework.Name.
                WriteFrame(stream, DataProtocolHeader.EMessageType.IdentificationTestResponse, new byte[0]);
                var identification = ReadFrame(stream);
                Assert.Equal(7, identification.type);
                var message = new IdentificationMessage();
                Assert.True(message.Decode(identification.payload, 0, identification.payload.Length));
                Assert.Equal(Framework.Name, (string)message.ieIdentification.sApplication);

                // An incoming watchdog request is expected to be answered with a type 2 frame.
                WriteFrame(stream, DataProtocolHeader.EMessageType.WatchdogRequest, new byte[0]);
                Assert.Equal(2, ReadFrame(stream).type);

                WriteFrame(stream, DataProtocolHeader.EMessageType.Data, Encoding.ASCII.GetBytes("ping"));
                Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return user.Received.Contains("ping"); }));
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.tcp.connection.Send(user.Connection, Encoding.ASCII.GetBytes("pong"));
                var data = ReadFrame(stream);
                Assert.Equal((3, "pong"), (data.type, Encoding.ASCII.GetString(data.payload)));
                // The connection is cancelled through the framework before the peer socket is
                // disposed.
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.tcp.connection.Cancel(user.Connection);
            }
            listener.Stop();
        }

        [Fact]
        public void NetworkTraceMirrorsTraceLinesAndTheStoredFile()
        {
            Framework.EnsureStarted();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string marker = Guid.NewGuid().ToString();
            cynotor.ng.logtrace.Trace("stored {0}", marker);
            // The "stored" line is confirmed in the trace file before network tracing starts. It
            // can then only reach the peer through SendStoredTraceFile, while the "mirrored" line
            // is traced after the connection exists.
            Assert.True(Framework.WaitFor(() => Framework.ReadShared(cynotor.ng.logtrace.TraceFilename).Contains("stored " + marker)));
            NetworkTrace.Start("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    NetworkStream stream = peer.GetStream();
                    stream.ReadTimeout = 5000;
                    Assert.True(Framework.WaitFor(() => NetworkTrace.Connected));
                    cynotor.ng.logtrace.Trace("mirrored {0}", marker);
                    NetworkTrace.SendStoredTraceFile();
                    var text = new StringBuilder();
                    // Frames are read until both markers appear in the collected type 3 text.
                    // Other frame types are skipped, and the 5000 ms ReadTimeout turns a missing
                    // line into an exception rather than an endless loop.
                    while (!(text.ToString().Contains("mirrored " + marker) && text.ToString().Contains("stored " + marker)))
                    {
                        var frame = ReadFrame(stream);
                        if (frame.type == 3) text.Append(Encoding.UTF8.GetString(frame.payload));
                    }
                }
            }
            finally
            {
                // Tracing and the listener are stopped even when an assertion or read fails.
                NetworkTrace.Stop();
                listener.Stop();
            }
        }
    }

    /// <summary>
    /// Kept apart from RuntimeTests in the StopLast collection because cynotor.ng.Stop shuts the
    /// framework down and is expected to log "Stopped NG Framework".
    /// </summary>
    [Collection(StopLast.Collection)]
    public class StopTests
    {
        /// <summary>
        /// Passes its level to StoppableBase and records its name in the shared list when stopped.
        /// The test expects the instances to be reached by cynotor.ng.Stop without any other
        /// registration.
        /// </summary>
        class Part : StoppableBase
        {
            public readonly List<string> Stops;
            readonly string _name;
            bool _stopped;
            public Part(string name, UserStopLevel level, List<string> stops) : base(level) { _name = name; Stops = stops; }
            public override string InstanceName { get { return _name; } }
            public override void Stop() { Stops.Add(_name); _stopped = true; }
            public override void Cancel() { }
            public override bool IsStopped { get { return _stopped; } }
            public override string StopStatus { get { return _stopped ? "stopped" : "running"; } }
        }

        [Fact]
        public void StopStopsInstancesInLevelOrderThenExits()
        {
            Framework.EnsureStarted();
            var stops = new List<string>();
            // The parts are created out of level order (5, First, 2). The expected stop sequence
            // "early", "middle", "late" shows that the framework stops them by ascending level,
            // not by creation order.
            var parts = new[] { new Part("late", (UserStopLevel)5, stops), new Part("early", UserStopLevel.First, stops), new Part("middle", (UserStopLevel)2, stops) };
            cynotor.ng.Stop();
            Assert.True(Framework.WaitFor(() => Framework.ReadShared(cynotor.ng.logtrace.LogFilename).Contains("Stopped NG Framework"), 10000));
            Assert.Equal(new[] { "early", "middle", "late" }, stops);
            // Keeps the parts reachable until the stop has finished, so the garbage collector
            // cannot reclaim them while the framework is stopping them.
            GC.KeepAlive(parts);
        }
    }
}
