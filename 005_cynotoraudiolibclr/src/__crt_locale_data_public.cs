/*
 * Opaque 16-byte native C++ value whose long field covers the first 8 bytes, with padding after
 * it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct __crt_locale_data_public
    {
        long data;
    } // __crt_locale_data_public
} // cynotor.audiolib.clr
