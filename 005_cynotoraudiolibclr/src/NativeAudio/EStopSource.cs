using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace NativeAudio
{
    /// <summary>
    /// Which side stopped; zero is the default when the source is unknown.
    /// </summary>
    public enum EStopSource
    {
        Unknown = 0,
        Capture = 1,
        Render = 2,
        /// <summary>
        /// The user (the host) stopped the stream through Media.Stop.
        /// </summary>
        USER = 3,
    } // EStopSource
} // NativeAudio
