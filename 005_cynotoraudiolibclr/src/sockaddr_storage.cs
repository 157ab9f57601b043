/*
 * Opaque 128-byte native C++ value marked UnsafeValueType; a long at offset 0, the rest padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=128)]
    internal struct sockaddr_storage
    {
        long data;
    } // sockaddr_storage
} // cynotor.audiolib.clr
