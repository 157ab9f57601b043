/*
 * Opaque 16-byte native C++ value marked UnsafeValueType: a two-byte short, then 14 bytes of
 * padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct in6_addr
    {
        short data;
    } // in6_addr
} // cynotor.audiolib.clr
