/*
 * Declares callbacks that each receive a Media instance: its outgoing RTP and RTCP bytes, its stop
 * source, reason and description, and RTCP data sent or received per connection index.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace NativeAudio
{
    public interface IMedia
    {
        void IMediaRtpDataOut(Media media, byte[] rtpData);
        void IMediaRtcpDataOut(Media media, int connectionIdx, byte[] rtcpData);
        void IMediaStopped(Media media, EStopSource source, EStopReason reason, string description);
        void IMediaRtcpSent(Media media, int connectionIdx, TRtcpData data);
        void IMediaRtcpReceived(Media media, int connectionIdx, TRtcpData data);
    }
} // NativeAudio
