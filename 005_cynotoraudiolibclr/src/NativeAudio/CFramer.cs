/*
 * Opaque 16-byte native C++ value: one long field padded out to 16 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace NativeAudio
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct CFramer
    {
        long data;
    } // CFramer
} // NativeAudio
