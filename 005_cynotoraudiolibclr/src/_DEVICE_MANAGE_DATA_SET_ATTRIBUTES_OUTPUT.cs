/*
 * Opaque 36-byte native C++ value marked UnsafeValueType; its one int sits at offset 0 and the
 * rest is padding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=36)]
    [UnsafeValueType]
    internal struct _DEVICE_MANAGE_DATA_SET_ATTRIBUTES_OUTPUT
    {
        int data;
    } // _DEVICE_MANAGE_DATA_SET_ATTRIBUTES_OUTPUT
} // cynotor.audiolib.clr
