using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace cynotor.audiolib.clr.NativeAudio
{
    /// <summary>
    /// Why a stream stopped; zero is the default when no reason is known.
    /// </summary>
    public enum EStopReason
    {
        Unknown = 0,
        NoAccess = 1,
        Unavailable = 2,
    } // EStopReason
} // cynotor.audiolib.clr.NativeAudio
