using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace NativeAudio
{
    /// <summary>
    /// Why a stream stopped; zero is the default when no reason is known.
    /// </summary>
    public enum EStopReason
    {
        Unknown = 0,
        NoAccess = 1,
        Unavailable = 2,
        /// <summary>
        /// No reason: the stop was asked for (same value as Unknown).
        /// </summary>
        NONE = Unknown,
    } // EStopReason
} // NativeAudio
