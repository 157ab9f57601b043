/*
 * Opaque 16-byte native C++ value: one long at offset 0, padded out to 16 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct _Stl_critical_section
    {
        long data;
    } // _Stl_critical_section
} // cynotor.audiolib.clr
