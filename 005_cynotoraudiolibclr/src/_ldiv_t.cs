/*
 * Opaque 8-byte native C++ value: a four-byte int followed by four bytes of padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct _ldiv_t
    {
        int data;
    } // _ldiv_t
} // cynotor.audiolib.clr
