/*
 * Opaque 8-byte native C++ value whose single long field fills the whole declared size.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct OpaqueHandle3
    {
        long data;
    } // OpaqueHandle3
} // cynotor.audiolib.clr
