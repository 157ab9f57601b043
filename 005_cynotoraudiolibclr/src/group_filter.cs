/*
 * Opaque 272-byte native C++ value marked UnsafeValueType; a long at offset 0, the rest padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using cynotor.audiolib.clr;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=272)]
    [UnsafeValueType]
    internal struct group_filter
    {
        long data;
    } // group_filter
} // cynotor.audiolib.clr
