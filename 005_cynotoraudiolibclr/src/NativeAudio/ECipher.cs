using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace cynotor.audiolib.clr.NativeAudio
{
    /// <summary>
    /// SRTP cipher choice; numeric values are fixed because they cross into native code.
    /// </summary>
    public enum ECipher
    {
        NULL_CIPHER = 0,
        AES_CM = 1,
        AES_F8 = 2,
        ARIA_128_CM = 3,
    } // ECipher
} // cynotor.audiolib.clr.NativeAudio
