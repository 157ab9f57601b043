using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace NativeAudio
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
        /// <summary>
        /// Same as NULL_CIPHER, under the name the callers use.
        /// </summary>
        NULL = NULL_CIPHER,
        /// <summary>
        /// Same as AES_F8, under the name the callers use.
        /// </summary>
        F8 = AES_F8,
    } // ECipher
} // NativeAudio
