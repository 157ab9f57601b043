/*
 * Starts the audio extension's call audio with the G.711 μ-law codec, sending into a recording
 * media sink. It checks the payload type of the first RTP packet, then stops the audio and checks
 * that sending ends and that no stop is reported back. The test reads the sink only under the
 * framework's synchronization lock, the same lock its audio calls are made under.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cynotor.Ng.Codecs;
using Cynotor.Vccb;
using NativeAudio;
using VoipCommonCodeBase.Extendable;
using VoipCommonCodeBase.Extension;
using Xunit;

namespace Cynotor.Tests
{
    public class AudioTests
    {
        /// <summary>
        /// Media sink standing in for the host's call: it keeps every RTP packet and counts stop
        /// reports, and it ignores RTCP and quality.
        /// </summary>
        class Call : IMediaOut
        {
            public readonly List<byte[]> Rtp = new List<byte[]>();
            public int Stops;
            /// <summary>
            /// Copies only the first dataSize bytes, so each entry holds the packet alone even when
            /// the buffer is longer.
            /// </summary>
            public void RtpDataOut(byte[] data, int dataSize) { Rtp.Add(data.Take(dataSize).ToArray()); }
            public void RtcpDataOut(int connectionIdx, byte[] data, int dataSize) { }
            public void Stopped(EStopSource stopSource, EStopReason stopReason, string description) { Stops++; }
            public void PlayoutQuality(uint quality) { }
            public void RtcpSent(int connectionIdx, TRtcpData data) { }
            public void RtcpReceived(int connectionIdx, TRtcpData data) { }
        }

        /// <summary>
        /// The call audio sends RTP with the codec's payload type until it is stopped; a stop the
        /// host asked for is not reported back to it (AudioExtension's IMediaStopped).
        /// </summary>
        [Fact]
        public void CallAudioSendsRtpUntilStoppedWithoutReportingTheHostsStop()
        {
            Framework.EnsureStarted();
            Audio audio = new AudioExtension();
            var call = new Call();
            lock (cynotor.ng.synchronization)
            {
                audio.Init();
                TCodec codec = audio.GetSupportedCodecs().First(c => c.Codec == ECodec.G711U);
                Assert.True(audio.StartCallAudio(call, codec.Codec, codec.PayloadType, codec.FrameSize, codec.SampleRate, (int)codec.DataRate, "", ""));
            }
            Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return call.Rtp.Count > 0; }));
            lock (cynotor.ng.synchronization)
            {
                // In an RTP header the second byte holds the marker bit at the top and the 7-bit
                // payload type below it, hence the mask 0x7f.
                Assert.Equal(Codecs.GetRtpPayloadType(ECodec.G711U), call.Rtp[0][1] & 0x7f);
                audio.StopCallAudio();
            }
            // The pause lets packets already under way arrive, so the count taken next is final
            // and the later 100 ms window must add none.
            Thread.Sleep(200);
            int sent;
            lock (cynotor.ng.synchronization)
                sent = call.Rtp.Count;
            Thread.Sleep(100);
            lock (cynotor.ng.synchronization)
                Assert.Equal((sent, 0), (call.Rtp.Count, call.Stops));
        }
    }
}
