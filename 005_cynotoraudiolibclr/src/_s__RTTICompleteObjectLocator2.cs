/*
 * Opaque 36-byte native C++ value: one int at offset 0, padded out to 36 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=36)]
    internal struct _s__RTTICompleteObjectLocator2
    {
        int data;
    } // _s__RTTICompleteObjectLocator2
} // cynotor.audiolib.clr
