/*
 * Opaque 284-byte native C++ value marked UnsafeValueType; one int at offset 0, the remainder
 * padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=284)]
    internal struct _OSVERSIONINFOEXW
    {
        int data;
    } // _OSVERSIONINFOEXW
} // cynotor.audiolib.clr
