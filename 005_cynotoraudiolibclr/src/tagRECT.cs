/*
 * Opaque 16-byte native C++ value marked UnsafeValueType; one int at offset 0, the rest padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    [UnsafeValueType]
    internal struct tagRECT
    {
        int data;
    } // tagRECT
} // cynotor.audiolib.clr
