/*
 * Opaque 24-byte native C++ value: one long at offset 0, padded out to 24 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=24)]
    internal struct _SECURITY_ATTRIBUTES
    {
        long data;
    } // _SECURITY_ATTRIBUTES
} // cynotor.audiolib.clr
