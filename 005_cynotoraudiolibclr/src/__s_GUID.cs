/*
 * Opaque 16-byte native C++ value marked UnsafeValueType, exposing only an int at offset 0.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct __s_GUID
    {
        int data;
    } // __s_GUID
} // cynotor.audiolib.clr
