/*
 * Opaque 28-byte native C++ value: one int at offset 0, padded out to 28 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=28)]
    internal struct _s__ThrowInfo
    {
        int data;
    } // _s__ThrowInfo
} // cynotor.audiolib.clr
