/*
 * Opaque 32-byte native C++ value: a long at offset 0, then padding up to Size.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace NativeAudio
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=32)]
    internal struct CAudioLibItf
    {
        long data;
    } // CAudioLibItf
} // NativeAudio
