/*
 * Opaque 16-byte native C++ value: a long at offset 0, then 8 bytes of padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct ossl_dispatch_st
    {
        long data;
    } // ossl_dispatch_st
} // cynotor.audiolib.clr
