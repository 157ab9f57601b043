/*
 * Opaque 32-byte native C++ value; managed code sees its size, not its contents.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace Codec
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=32)]
    internal struct G711a
    {
        long data;
    } // G711a
} // Codec
