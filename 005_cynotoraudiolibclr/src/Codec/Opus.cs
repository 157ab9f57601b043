/*
 * Opaque 48-byte native C++ value whose contents managed code cannot reach.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace Codec
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=48)]
    internal struct Opus
    {
        long data;
    } // Opus
} // Codec
