/*
 * Opaque 16-byte native C++ value marked UnsafeValueType, exposing only an int at offset 0.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    [UnsafeValueType]
    internal struct _GUID
    {
        int data;
    } // _GUID
} // cynotor.audiolib.clr
