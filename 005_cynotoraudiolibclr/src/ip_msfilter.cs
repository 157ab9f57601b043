/*
 * Opaque 20-byte native C++ value marked UnsafeValueType; one int at offset 0, the rest padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=20)]
    internal struct ip_msfilter
    {
        int data;
    } // ip_msfilter
} // cynotor.audiolib.clr
