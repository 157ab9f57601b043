/*
 * Opaque 36-byte native C++ value marked UnsafeValueType; one int at offset 0, the rest padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=36)]
    internal struct _s__RTTIBaseClassDescriptor
    {
        int data;
    } // _s__RTTIBaseClassDescriptor
} // cynotor.audiolib.clr
