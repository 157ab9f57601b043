/*
 * Opaque 48-byte native C++ value marked UnsafeValueType: a long at offset 0, then padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=48)]
    internal struct stat
    {
        long data;
    } // stat
} // cynotor.audiolib.clr
