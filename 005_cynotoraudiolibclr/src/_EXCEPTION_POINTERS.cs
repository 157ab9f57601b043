/*
 * Opaque 16-byte native C++ value: a long field at offset 0, padded to 16 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct _EXCEPTION_POINTERS
    {
        long data;
    } // _EXCEPTION_POINTERS
} // cynotor.audiolib.clr
