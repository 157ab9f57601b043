/*
 * Opaque 16-byte native C++ value marked UnsafeValueType: a long at offset 0, then padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct __std_type_info_data
    {
        long data;
    } // __std_type_info_data
} // cynotor.audiolib.clr
