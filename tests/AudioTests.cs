using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Codecs;
using Cynotor.Vccb;
using NativeAudio;
using VoipCommonCodeBase.Extendable;
using VoipCommonCodeBase.Extension;
using Xunit;
using EncryptionV2 = Messages.AdditionalCallControlVoipBearerMessage.EncryptionV2;

namespace Cynotor.Tests
{
    public class AudioTests
    {
        class Call : IMediaOut
        {
            public readonly List<byte[]> Rtp = new List<byte[]>();
            public readonly List<byte[]> Rtcp = new List<byte[]>();
            public readonly List<TRtcpData> Sent = new List<TRtcpData>();
            public readonly List<TRtcpData> Received = new List<TRtcpData>();
            public readonly List<uint> Quality = new List<uint>();
            public int Stops;
            public void RtpDataOut(byte[] data, int dataSize) { Rtp.Add(data.Take(dataSize).ToArray()); }
            public void RtcpDataOut(int connectionIdx, byte[] data, int dataSize) { Rtcp.Add(data.Take(dataSize).ToArray()); }
            public void Stopped(EStopSource stopSource, EStopReason stopReason, string description) { Stops++; }
            public void PlayoutQuality(uint quality) { Quality.Add(quality); }
            public void RtcpSent(int connectionIdx, TRtcpData data) { Sent.Add(data); }
            public void RtcpReceived(int connectionIdx, TRtcpData data) { Received.Add(data); }
        }

        [Fact]
        public void CallAudioSendsRtpReportsLossAndQualityAndStops()
        {
            Framework.EnsureStarted();
            Audio audio = new AudioExtension();
            var call = new Call();
            TCodec codec;
            lock (cynotor.ng.synchronization)
            {
                audio.Init();
                codec = audio.GetSupportedCodecs().First(c => c.Codec == ECodec.G711U);
                Assert.Equal(Codecs.GetRtpPayloadType(ECodec.G711U), codec.PayloadType);
                Assert.True(audio.StartCallAudio(call, codec.Codec, codec.PayloadType, codec.FrameSize, codec.SampleRate, (int)codec.DataRate, "", ""));
                audio.SetEncryption(EncryptionV2.EAuthentication.HMAC_SHA1_80, EncryptionV2.ECipher.AES_CM, new byte[16], new byte[14]);
                audio.RtcpSetFastMode(0, 20);
            }

            // The packets that go out come back in, as from an echoing peer, but every tenth is
            // lost: the receiver reports count the loss, the far end's copy of them reports it
            // back, and the playout quality the timer reports after 10 s is neither good nor bad.
            int echoed = 0, reflected = 0;
            Assert.True(Framework.WaitFor(() =>
            {
                lock (cynotor.ng.synchronization)
                {
                    for (; echoed < call.Rtp.Count; echoed++)
                        if (echoed % 10 != 9)
                            audio.RtpDataReceived(0, call.Rtp[echoed], call.Rtp[echoed].Length);
                    for (; reflected < call.Rtcp.Count; reflected++)
                        audio.RtcpDataReceived(0, call.Rtcp[reflected], call.Rtcp[reflected].Length);
                    return call.Quality.Count > 0;
                }
            }, 12000));
            lock (cynotor.ng.synchronization)
            {
                Assert.Equal(((int)codec.PayloadType, 12 + codec.FixedPayloadSize), (call.Rtp[0][1] & 0x7f, (int?)call.Rtp[0].Length));
                Assert.Contains(call.Sent, r => r.PacketLoss > 5 && r.PacketLoss < 20);
                Assert.Contains(call.Received, r => r.PacketLoss > 5 && r.PacketLoss < 20);
                Assert.InRange(call.Quality[0], 2u, 9u);
                audio.StopCallAudio();
            }
            System.Threading.Thread.Sleep(200);
            int sent;
            lock (cynotor.ng.synchronization)
                sent = call.Rtp.Count;
            System.Threading.Thread.Sleep(100);
            lock (cynotor.ng.synchronization)
                Assert.Equal((sent, 0), (call.Rtp.Count, call.Stops));
        }
    }
}
