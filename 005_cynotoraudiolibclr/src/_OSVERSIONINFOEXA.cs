/*
 * Opaque 156-byte native C++ value marked UnsafeValueType; one int at offset 0, the remainder
 * padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=156)]
    internal struct _OSVERSIONINFOEXA
    {
        int data;
    } // _OSVERSIONINFOEXA
} // cynotor.audiolib.clr
