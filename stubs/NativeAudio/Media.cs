// Stand-in for the native audio engine and its devices (the C++/CLI NativeAudio.Media over the
// native capture, render, codec, RTP/RTCP, SRTP and playout code), which is not in the source: the
// engine is a device-bound native library. This one offers one render and one capture device and
// the two G.711 codecs. While capture runs it sends an RTP packet carrying a frame of G.711 silence
// every frame through IMedia.IMediaRtpDataOut. It counts the RTP packets UdpDataIn hands it, sends
// an RTCP receiver report per connection every few seconds through IMediaRtcpDataOut, reports the
// loss it saw (from the sequence numbers) through IMediaRtcpSent and the loss the far end reports
// through IMediaRtcpReceived, and computes the playout quality from what arrived. It plays nothing
// and records nothing; SRTP is not applied. Stop is reported through IMediaStopped from the engine
// thread, after its last packet.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Cynotor.Ng.Codecs;

namespace NativeAudio
{
    public class Media : IDisposable
    {
        private const string RenderDeviceId = "NativeAudio.Render.0";
        private const string CaptureDeviceId = "NativeAudio.Capture.0";
        private const double RtcpIntervalMs = 5000;
        private const double RtcpFastIntervalMs = 1000;
        private const byte RtcpReceiverReport = 201;

        /// <summary>
        /// Playout quality bounds, in percent of the frames due that did not arrive: at or below
        /// Quality10Percent the quality is 10, at or above Quality0Percent it is 1.
        /// </summary>
        private const uint Quality10Percent = 1;
        private const uint Quality0Percent = 20;

        /// <summary>
        /// Receive state of one connection (RFC 3550 A.3).
        /// </summary>
        private sealed class Connection
        {
            public bool HasSource;
            public uint SourceSsrc;
            public ushort BaseSeq;
            public ushort MaxSeq;
            public uint Received;
            public uint ExpectedPrior;
            public uint ReceivedPrior;
            public double NextRtcpMs;
            public uint FastReportsLeft;
        }

        private readonly IMedia _Callback;
        private readonly object _Lock = new object();
        private readonly Stopwatch _Clock = Stopwatch.StartNew();
        private readonly AutoResetEvent _Wake = new AutoResetEvent(false);
        private readonly Connection[] _Connections;
        private readonly byte _PayloadType;
        private readonly byte _Silence;
        private readonly int _FrameBytes;
        private readonly uint _FrameSize;
        private readonly double _FrameMs;
        private readonly uint _Ssrc;
        private ushort _Sequence;
        private uint _Timestamp;
        private bool _Marker = true;
        private double _NextFrameMs;
        private bool _Capturing;
        private bool _Rendering;
        private volatile bool _Stopped;
        private bool _ReportStop;
        private Thread _Thread;
        private int _PreferredConnection = -1;
        private double _PlayoutWindowStartMs;
        private readonly HashSet<ushort> _PlayoutWindowFrames = new HashSet<ushort>();
        private bool _CaptureMute;

        /// <summary>
        /// codec is a Cynotor.Ng.Codecs.ECodec number (G711A or G711U), frameSize in samples;
        /// connections is the number of connection indexes RTP and RTCP may arrive on.
        /// </summary>
        public Media(IMedia callback, byte payloadType, int channels, int codec, uint sampleRate, uint frameSize, uint dataRate, int connections)
        {
            this._Callback = callback;
            this._Silence = (ECodec)codec == ECodec.G711U ? (byte)0xFF : (byte)0xD5;
            this._PayloadType = (byte)(payloadType & 0x7F);
            this._FrameSize = frameSize;
            this._FrameBytes = (int)frameSize * channels;
            this._FrameMs = frameSize * 1000.0 / sampleRate;
            this._Ssrc = (uint)Random.Shared.NextInt64(1, uint.MaxValue);
            this._Sequence = (ushort)Random.Shared.Next(ushort.MaxValue + 1);
            this._Timestamp = (uint)Random.Shared.NextInt64(uint.MaxValue + 1L);
            this._Connections = new Connection[connections];
            for (int i = 0; i < connections; ++i)
            {
                this._Connections[i] = new Connection();
            }
        }

        public static TCodecInfo[] GetSupportedCodecs()
        {
            return new[] { G711Info(ECodec.G711A), G711Info(ECodec.G711U) };
        }

        private static TCodecInfo G711Info(ECodec codec)
        {
            return new TCodecInfo
            {
                Codec = (int)codec,
                PayloadType = Codecs.GetRtpPayloadType(codec),
                FrameSize = 160,
                SampleRate = 8000,
                DataRate = 64000,
                FixedPayloadSize = Codecs.GetCodecPayloadSize20msFrame(codec),
            };
        }

        /// <summary>
        /// devices maps device id to name; defaultDeviceId is the id of the default device.
        /// </summary>
        public static bool GetRenderDevices(out Dictionary<string, string> devices, out string defaultDeviceId)
        {
            devices = new Dictionary<string, string> { [RenderDeviceId] = "Render device" };
            defaultDeviceId = RenderDeviceId;
            return true;
        }

        public static bool GetCaptureDevices(out Dictionary<string, string> devices, out string defaultDeviceId)
        {
            devices = new Dictionary<string, string> { [CaptureDeviceId] = "Capture device" };
            defaultDeviceId = CaptureDeviceId;
            return true;
        }

        /// <summary>
        /// The capture source is silence, so muting does not change what is sent.
        /// </summary>
        public bool CaptureMute
        {
            get { lock (this._Lock) { return this._CaptureMute; } }
            set { lock (this._Lock) { this._CaptureMute = value; } }
        }

        public void StartCapture(string deviceId)
        {
            SelectDevice(deviceId, CaptureDeviceId);
            lock (this._Lock)
            {
                if (!this._Capturing)
                {
                    this._Capturing = true;
                    this._NextFrameMs = this.NowMs;
                }
                this.StartThread();
            }
            this._Wake.Set();
        }

        public void StartRender(string deviceId)
        {
            SelectDevice(deviceId, RenderDeviceId);
            lock (this._Lock)
            {
                if (!this._Rendering)
                {
                    this._Rendering = true;
                    this._PlayoutWindowStartMs = this.NowMs;
                    this._PlayoutWindowFrames.Clear();
                }
                this.StartThread();
            }
            this._Wake.Set();
        }

        public void SwitchRenderDevice(string deviceId)
        {
            SelectDevice(deviceId, RenderDeviceId);
        }

        public void SwitchCaptureDevice(string deviceId)
        {
            SelectDevice(deviceId, CaptureDeviceId);
        }

        /// <summary>
        /// Playout takes the audio of this connection only; -1 takes it from any connection.
        /// </summary>
        public void SetPreferredConnection(int connectionIdx)
        {
            lock (this._Lock)
            {
                this._PreferredConnection = connectionIdx;
            }
        }

        /// <summary>
        /// The next numberOfPackets receiver reports of the connection go out RtcpFastIntervalMs
        /// apart instead of RtcpIntervalMs.
        /// </summary>
        public void RtcpSetFastMode(int connectionIdx, uint numberOfPackets)
        {
            lock (this._Lock)
            {
                if (this.ConnectionAt(connectionIdx) is { } connection)
                {
                    connection.FastReportsLeft = numberOfPackets;
                    if (numberOfPackets > 0)
                    {
                        connection.NextRtcpMs = Math.Min(connection.NextRtcpMs, this.NowMs + RtcpFastIntervalMs);
                    }
                }
            }
            this._Wake.Set();
        }

        public void SetSrtp(EAuthentication authentication, ECipher cipher, byte[] key, byte[] salt)
        {
            Environment.Trace("SRTP set to {0}/{1}; packets are not protected", authentication, cipher);
        }

        /// <summary>
        /// Takes an RTP or RTCP packet (told apart by the packet type byte, RFC 5761) received on a
        /// connection; packets of other connection indexes or of other forms are dropped.
        /// </summary>
        public void UdpDataIn(int connectionIdx, byte[] data, uint length)
        {
            if (data == null || length < 8 || length > data.Length || data[0] >> 6 != 2)
            {
                return;
            }
            var received = new List<TRtcpData>();
            lock (this._Lock)
            {
                if (this._Stopped || this.ConnectionAt(connectionIdx) is not { } connection)
                {
                    return;
                }
                if (data[1] >= 192 && data[1] <= 223)
                {
                    this.RtcpIn(data, (int)length, received);
                }
                else if (length >= 12)
                {
                    this.RtpIn(connectionIdx, connection, data);
                }
            }
            foreach (var report in received)
            {
                this._Callback.IMediaRtcpReceived(this, connectionIdx, report);
            }
        }

        /// <summary>
        /// The playout quality, 1 (bad) to 10 (good), of the frames due since the previous call (or
        /// since render started): the share of them that did not arrive, between Quality10Percent
        /// and Quality0Percent. 10 while render does not run or no frame was due yet.
        /// </summary>
        public uint GetPlayoutQuality()
        {
            lock (this._Lock)
            {
                var now = this.NowMs;
                var due = this._Rendering ? (uint)((now - this._PlayoutWindowStartMs) / this._FrameMs) : 0;
                if (due == 0)
                {
                    return 10;
                }
                var arrived = Math.Min((uint)this._PlayoutWindowFrames.Count, due);
                var missingPercent = (due - arrived) * 100 / due;
                this._PlayoutWindowStartMs += due * this._FrameMs;
                this._PlayoutWindowFrames.Clear();
                return QualityLevel(missingPercent, Quality0Percent, Quality10Percent);
            }
        }

        /// <summary>
        /// The native engine's mapping of a count onto a quality (005's Module1.GetQualityLevel): 10 at
        /// or below value10, 1 at or above value0, linear in between. Module1 itself can't be called:
        /// its type does not load on .NET, having native (IJW) methods.
        /// </summary>
        private static uint QualityLevel(uint count, uint value0, uint value10)
        {
            if (count <= value10)
            {
                return 10;
            }
            if (count >= value0)
            {
                return 1;
            }
            return 10 - ((count - value10) * 10 / (value0 - value10));
        }

        /// <summary>
        /// Stops capture, render and reporting. The stop is reported through IMediaStopped (source
        /// USER, reason NONE) from the engine thread, after its last packet callback; Stop does not
        /// wait for it, so it may be called with the host's lock held or from a callback.
        /// </summary>
        public void Stop()
        {
            if (this.Halt(true, out var engineRunning) && !engineRunning)
            {
                ThreadPool.QueueUserWorkItem(_ => this.ReportStopped());
            }
        }

        /// <summary>
        /// Stops like Stop, without reporting it.
        /// </summary>
        public void Dispose()
        {
            this.Halt(false, out _);
        }

        /// <summary>
        /// Returns false when already stopped; engineRunning tells whether the engine thread will
        /// see the stop (and report it when report is set).
        /// </summary>
        private bool Halt(bool report, out bool engineRunning)
        {
            lock (this._Lock)
            {
                engineRunning = this._Thread != null;
                if (this._Stopped)
                {
                    return false;
                }
                this._Stopped = true;
                this._ReportStop = report;
                this._Capturing = false;
                this._Rendering = false;
            }
            this._Wake.Set();
            return true;
        }

        private void ReportStopped()
        {
            this._Callback.IMediaStopped(this, EStopSource.USER, EStopReason.NONE, "Stopped");
        }

        private double NowMs => this._Clock.Elapsed.TotalMilliseconds;

        private Connection ConnectionAt(int connectionIdx)
        {
            return connectionIdx >= 0 && connectionIdx < this._Connections.Length ? this._Connections[connectionIdx] : null;
        }

        /// <summary>
        /// There is one device of each kind: an id naming another device selects it too.
        /// </summary>
        private static void SelectDevice(string deviceId, string onlyDeviceId)
        {
            if (!string.IsNullOrEmpty(deviceId) && deviceId != onlyDeviceId)
            {
                Environment.Trace("No device {0}; using {1}", deviceId, onlyDeviceId);
            }
        }

        private void StartThread()
        {
            if (this._Thread != null)
            {
                return;
            }
            var now = this.NowMs;
            foreach (var connection in this._Connections)
            {
                connection.NextRtcpMs = now + (connection.FastReportsLeft > 0 ? RtcpFastIntervalMs : RtcpIntervalMs);
            }
            this._Thread = new Thread(this.Run) { IsBackground = true, Name = "NativeAudio.Media" };
            this._Thread.Start();
        }

        /// <summary>
        /// The engine thread: sends the frames and reports that are due, then sleeps until the next
        /// one; reports the stop last. Callbacks are made outside the lock.
        /// </summary>
        private void Run()
        {
            var rtp = new List<byte[]>();
            var rtcp = new List<(int Index, byte[] Packet, TRtcpData? Sent)>();
            while (true)
            {
                double wait;
                lock (this._Lock)
                {
                    if (this._Stopped)
                    {
                        break;
                    }
                    var now = this.NowMs;
                    wait = 1000;
                    if (this._Capturing)
                    {
                        while (this._NextFrameMs <= now)
                        {
                            rtp.Add(this.NextRtpPacket());
                            this._NextFrameMs += this._FrameMs;
                        }
                        wait = Math.Min(wait, this._NextFrameMs - now);
                    }
                    for (int i = 0; i < this._Connections.Length; ++i)
                    {
                        var connection = this._Connections[i];
                        if (connection.NextRtcpMs <= now)
                        {
                            var packet = this.ReceiverReport(connection, out var sent);
                            rtcp.Add((i, packet, sent));
                            var fast = connection.FastReportsLeft > 0;
                            if (fast)
                            {
                                connection.FastReportsLeft--;
                            }
                            connection.NextRtcpMs = now + (fast ? RtcpFastIntervalMs : RtcpIntervalMs);
                        }
                        wait = Math.Min(wait, connection.NextRtcpMs - now);
                    }
                }
                foreach (var packet in rtp)
                {
                    if (this._Stopped)
                    {
                        break;
                    }
                    this._Callback.IMediaRtpDataOut(this, packet);
                }
                foreach (var (index, packet, sent) in rtcp)
                {
                    if (this._Stopped)
                    {
                        break;
                    }
                    this._Callback.IMediaRtcpDataOut(this, index, packet);
                    if (sent is { } data)
                    {
                        this._Callback.IMediaRtcpSent(this, index, data);
                    }
                }
                rtp.Clear();
                rtcp.Clear();
                this._Wake.WaitOne(TimeSpan.FromMilliseconds(Math.Max(0, wait)));
            }
            if (this._ReportStop)
            {
                this.ReportStopped();
            }
        }

        private byte[] NextRtpPacket()
        {
            var packet = new byte[12 + this._FrameBytes];
            packet[0] = 0x80;
            packet[1] = (byte)((this._Marker ? 0x80 : 0) | this._PayloadType);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), this._Sequence);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(4), this._Timestamp);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(8), this._Ssrc);
            packet.AsSpan(12).Fill(this._Silence);
            this._Marker = false;
            this._Sequence++;
            this._Timestamp += this._FrameSize;
            return packet;
        }

        private void RtpIn(int connectionIdx, Connection connection, byte[] data)
        {
            var seq = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(2));
            if (!connection.HasSource)
            {
                connection.HasSource = true;
                connection.SourceSsrc = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(8));
                connection.BaseSeq = seq;
                connection.MaxSeq = seq;
            }
            else if ((short)(seq - connection.MaxSeq) > 0)
            {
                connection.MaxSeq = seq;
            }
            connection.Received++;

            if (this._Rendering && (this._PreferredConnection < 0 || this._PreferredConnection == connectionIdx))
            {
                this._PlayoutWindowFrames.Add(seq);
            }
        }

        /// <summary>
        /// Reads the receiver reports of a compound RTCP packet and reports the loss the far end
        /// gives for this media's stream.
        /// </summary>
        private void RtcpIn(byte[] data, int length, List<TRtcpData> received)
        {
            for (int offset = 0; offset + 8 <= length && data[offset] >> 6 == 2;)
            {
                var count = data[offset] & 0x1F;
                var size = (BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(offset + 2)) + 1) * 4;
                if (offset + size > length)
                {
                    break;
                }
                for (int i = 0, block = offset + 8; data[offset + 1] == RtcpReceiverReport && i < count && block + 24 <= offset + size; ++i, block += 24)
                {
                    if (BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(block)) == this._Ssrc)
                    {
                        received.Add(new TRtcpData { PacketLoss = data[block + 4] * 100.0 / 256, RoundTripDelay = 0 });
                    }
                }
                offset += size;
            }
        }

        /// <summary>
        /// A receiver report (RFC 3550 6.4.2) of the connection, with a report block once RTP has
        /// arrived on it; sent then carries the loss since the previous report.
        /// </summary>
        private byte[] ReceiverReport(Connection connection, out TRtcpData? sent)
        {
            sent = null;
            var packet = new byte[connection.HasSource ? 32 : 8];
            packet[0] = (byte)(0x80 | (connection.HasSource ? 1 : 0));
            packet[1] = RtcpReceiverReport;
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(packet.Length / 4 - 1));
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(4), this._Ssrc);
            if (!connection.HasSource)
            {
                return packet;
            }
            var expected = (uint)(ushort)(connection.MaxSeq - connection.BaseSeq) + 1;
            var lost = (long)expected - connection.Received;
            var expectedInterval = expected - connection.ExpectedPrior;
            var lostInterval = (long)expectedInterval - (connection.Received - connection.ReceivedPrior);
            connection.ExpectedPrior = expected;
            connection.ReceivedPrior = connection.Received;
            var fraction = expectedInterval == 0 || lostInterval <= 0 ? 0 : (lostInterval << 8) / expectedInterval;

            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(8), connection.SourceSsrc);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(12), (uint)(fraction << 24) | ((uint)lost & 0xFFFFFF));
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(16), connection.MaxSeq);
            sent = new TRtcpData
            {
                PacketLoss = expectedInterval == 0 || lostInterval <= 0 ? 0 : lostInterval * 100.0 / expectedInterval,
                RoundTripDelay = 0,
            };
            return packet;
        }
    }
}
