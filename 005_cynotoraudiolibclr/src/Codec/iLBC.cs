/*
 * Opaque 40-byte native C++ value whose contents managed code cannot reach.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace Codec
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=40)]
    internal struct iLBC
    {
        long data;
    } // iLBC
} // Codec
