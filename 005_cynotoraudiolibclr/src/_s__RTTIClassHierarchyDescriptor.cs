/*
 * Opaque 20-byte native C++ value: one int at offset 0, padded out to 20 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=20)]
    internal struct _s__RTTIClassHierarchyDescriptor
    {
        int data;
    } // _s__RTTIClassHierarchyDescriptor
} // cynotor.audiolib.clr
