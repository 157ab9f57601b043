/*
 * Opaque 40-byte native C++ value: one long at offset 0, padded out to 40 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=40)]
    internal struct ossl_param_st
    {
        long data;
    } // ossl_param_st
} // cynotor.audiolib.clr
