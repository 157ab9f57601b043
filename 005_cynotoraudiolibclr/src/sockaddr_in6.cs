/*
 * Opaque 28-byte native C++ value marked UnsafeValueType, with a nested 4-byte union type.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=28)]
    internal struct sockaddr_in6
    {
        /// <summary>
        /// A declared type only; the outer layout stays one int plus padding to 28 bytes.
        /// </summary>
        [NativeCppClass]
        [StructLayout(LayoutKind.Explicit, Size=4)]
        internal struct Union1
        {
            [FieldOffset(0)]
            int data;
        } // Union1

        int data;
    } // sockaddr_in6
} // cynotor.audiolib.clr
