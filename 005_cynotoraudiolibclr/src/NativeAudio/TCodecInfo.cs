using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace NativeAudio
{
    /// <summary>
    /// One codec the engine offers, as listed by Media.GetSupportedCodecs.
    /// </summary>
    public class TCodecInfo
    {
        /// <summary>
        /// Codec id, numbered as Cynotor.Ng.Codecs.ECodec; the same number Media's constructor takes.
        /// </summary>
        public int Codec;
        public byte PayloadType;
        /// <summary>
        /// Samples per frame (160 for 20 ms at 8 kHz).
        /// </summary>
        public uint FrameSize;
        /// <summary>
        /// Samples per second.
        /// </summary>
        public uint SampleRate;
        /// <summary>
        /// Bits per second.
        /// </summary>
        public uint DataRate;
        /// <summary>
        /// Payload bytes of every frame; 0 when the size varies.
        /// </summary>
        public uint FixedPayloadSize;
    } // TCodecInfo
} // NativeAudio
