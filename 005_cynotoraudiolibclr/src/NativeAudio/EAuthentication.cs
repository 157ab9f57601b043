/*
 * Lists authentication choices as integer values: none, or one of two HMAC-SHA1 variants.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
namespace NativeAudio
{
    public enum EAuthentication
    {
        NONE = 0,
        HMAC_SHA1_80 = 1,
        HMAC_SHA1_32 = 2,
    } // EAuthentication
} // NativeAudio
