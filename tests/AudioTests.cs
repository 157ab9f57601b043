using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
            public readonly List<uint> Quality = new List<uint>();
            public int Stops;
            public void RtpDataOut(byte[] data, int dataSize) { Rtp.Add(data.Take(dataSize).ToArray()); }
            public void RtcpDataOut(int connectionIdx, byte[] data, int dataSize) { }
            public void Stopped(EStopSource stopSource, EStopReason stopReason, string description) { Stops++; }
            public void PlayoutQuality(uint quality) { Quality.Add(quality); }
            public void RtcpSent(int connectionIdx, TRtcpData data) { }
            public void RtcpReceived(int connectionIdx, TRtcpData data) { }
        }

        static Media Engine(AudioExtension extension)
        {
            return (Media)typeof(AudioExtension).GetField("_Media", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(extension);
        }

        [Fact]
        public void SupportedCodecsAreTheEngines()
        {
            Framework.EnsureStarted();
            Audio audio = new AudioExtension();
            List<TCodec> codecs;
            lock (cynotor.ng.synchronization)
                codecs = audio.GetSupportedCodecs().ToList();
            Assert.Equal(new[] { ECodec.G711A, ECodec.G711U }, codecs.Select(c => c.Codec).OrderBy(c => c));
            Assert.All(codecs, c => Assert.Equal(Codecs.GetRtpPayloadType(c.Codec), c.PayloadType));
        }

        [Fact]
        public void CallAudioSendsRtpReportsQualityAndStops()
        {
            Framework.EnsureStarted();
            var extension = new AudioExtension();
            Audio audio = extension;
            var call = new Call();
            lock (cynotor.ng.synchronization)
            {
                audio.Init();
                Assert.True(audio.StartCallAudio(call, ECodec.G711A, 8, 160, 8000, 64000, "", ""));
                audio.SetEncryption(EncryptionV2.EAuthentication.HMAC_SHA1_80, EncryptionV2.ECipher.AES_CM, new byte[16], new byte[14]);
            }
            Media engine = Engine(extension);
            Assert.Equal((NativeAudio.EAuthentication.HMAC_SHA1_80, NativeAudio.ECipher.AES_CM), (engine.Authentication, engine.Cipher));

            // Each packet that goes out comes back in, as from an echoing peer: the playout
            // quality the timer reports after 10 s is then good.
            int echoed = 0;
            Assert.True(Framework.WaitFor(() =>
            {
                lock (cynotor.ng.synchronization)
                {
                    for (; echoed < call.Rtp.Count; echoed++)
                        audio.RtpDataReceived(0, call.Rtp[echoed], call.Rtp[echoed].Length);
                    return call.Quality.Count > 0;
                }
            }, 12000));
            Assert.Equal(8, call.Rtp[0][1] & 0x7f);
            Assert.True(engine.RtpPacketsReceived > 0);
            Assert.True(call.Quality[0] > 5);

            lock (cynotor.ng.synchronization)
                audio.StopCallAudio();
            Assert.True(Framework.WaitFor(() => { lock (cynotor.ng.synchronization) return Engine(extension) == null; }));
            int sent = call.Rtp.Count;
            System.Threading.Thread.Sleep(100);
            Assert.Equal(sent, call.Rtp.Count);
            Assert.Equal(0, call.Stops);
        }
    }
}
