/*
 * Opaque 60-byte native C++ value marked UnsafeValueType; one int at offset 0, the rest padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=60)]
    internal struct tagTEXTMETRICW
    {
        int data;
    } // tagTEXTMETRICW
} // cynotor.audiolib.clr
