/*
 * Opaque 72-byte native C++ value: one long at offset 0, padded out to 72 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=72)]
    internal struct _TP_CALLBACK_ENVIRON_V3
    {
        long data;
    } // _TP_CALLBACK_ENVIRON_V3
} // cynotor.audiolib.clr
