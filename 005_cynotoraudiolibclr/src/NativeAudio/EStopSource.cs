using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace cynotor.audiolib.clr.NativeAudio
{
    /// <summary>
    /// Which side stopped; zero is the default when the source is unknown.
    /// </summary>
    public enum EStopSource
    {
        Unknown = 0,
        Capture = 1,
        Render = 2,
    } // EStopSource
} // cynotor.audiolib.clr.NativeAudio
