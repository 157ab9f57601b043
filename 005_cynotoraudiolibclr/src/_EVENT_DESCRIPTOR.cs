/*
 * Opaque 16-byte native C++ value marked UnsafeValueType, with a long at offset 0 and padding
 * after it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct _EVENT_DESCRIPTOR
    {
        long data;
    } // _EVENT_DESCRIPTOR
} // cynotor.audiolib.clr
