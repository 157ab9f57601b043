/*
 * Opaque 16-byte native C++ value with five nested 4-byte union types; only the outer long field
 * and the Size attribute shape its layout.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [UnsafeValueType]
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct _EVENT_DATA_DESCRIPTOR
    {
        /// <summary>
        /// Union1 through Union5 share one shape: explicit layout, 4 bytes, an int at offset 0;
        /// none is a field of the outer struct, so none adds to its 16 bytes.
        /// </summary>
        [NativeCppClass]
        [StructLayout(LayoutKind.Explicit, Size=4)]
        internal struct Union1
        {
            [FieldOffset(0)]
            int data;
            /// <summary>
            /// Parts is a nested type, not a field, so it does not overlay the int; its 4 bytes
            /// only matter where Parts itself is used.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=4)]
            internal struct Parts
            {
                short data;
            } // Parts
        } // Union1

        [NativeCppClass]
        [StructLayout(LayoutKind.Explicit, Size=4)]
        internal struct Union2
        {
            [FieldOffset(0)]
            int data;
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=4)]
            internal struct Parts
            {
                short data;
            } // Parts
        } // Union2

        [NativeCppClass]
        [StructLayout(LayoutKind.Explicit, Size=4)]
        internal struct Union3
        {
            [FieldOffset(0)]
            int data;
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=4)]
            internal struct Parts
            {
                short data;
            } // Parts
        } // Union3

        [NativeCppClass]
        [StructLayout(LayoutKind.Explicit, Size=4)]
        internal struct Union4
        {
            [FieldOffset(0)]
            int data;
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=4)]
            internal struct Parts
            {
                short data;
            } // Parts
        } // Union4

        [NativeCppClass]
        [StructLayout(LayoutKind.Explicit, Size=4)]
        internal struct Union5
        {
            [FieldOffset(0)]
            int data;
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=4)]
            internal struct Parts
            {
                short data;
            } // Parts
        } // Union5

        /// <summary>
        /// The only instance field of the outer struct: 8 bytes at offset 0, with Size=16 padding
        /// the rest.
        /// </summary>
        long data;
    } // _EVENT_DATA_DESCRIPTOR
} // cynotor.audiolib.clr
