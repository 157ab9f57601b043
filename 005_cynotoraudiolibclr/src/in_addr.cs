/*
 * Opaque 4-byte native C++ value whose one int exactly fills the declared size.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct in_addr
    {
        int data;
    } // in_addr
} // cynotor.audiolib.clr
