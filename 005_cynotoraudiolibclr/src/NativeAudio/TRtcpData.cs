using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace NativeAudio
{
    /// <summary>
    /// One RTCP report of a connection, as sent or received by a Media instance.
    /// </summary>
    public struct TRtcpData
    {
        /// <summary>
        /// Packets lost in the reported interval, in percent (0-100).
        /// </summary>
        public double PacketLoss;
        /// <summary>
        /// Round-trip delay in milliseconds; 0 while not yet known.
        /// </summary>
        public uint RoundTripDelay;
    } // TRtcpData
} // NativeAudio
