/*
 * Outbound audio engine callbacks: RTP and RTCP packets to send, stop notices with source and
 * reason, playout quality, RTCP traffic per connection index.
 */
using Cynotor.Ng.Codecs;
using NativeAudio;

namespace Cynotor.Vccb
{
    public interface IMediaOut
    {
        void RtpDataOut(byte[] data, int dataSize);

        void RtcpDataOut( int connectionIdx, byte[] data, int dataSize );

        void Stopped(EStopSource stopSource, EStopReason stopReason, string description);

        void PlayoutQuality( uint quality );

        void RtcpSent( int connectionIdx, TRtcpData data );

        void RtcpReceived( int connectionIdx, TRtcpData data );
    }
}
