/*
 * Opaque 24-byte native C++ value with four identical nested union types, each 24 bytes and each
 * holding a Parts type that holds an Inner type.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=24)]
    internal struct tagPROPVARIANT
    {
        /// <summary>
        /// Union1 to Union4 differ only in name: explicit layout, 24 bytes, a long at offset 0, and
        /// nested types that add nothing to the union's size.
        /// </summary>
        [NativeCppClass]
        [UnsafeValueType]
        [StructLayout(LayoutKind.Explicit, Size=24)]
        internal struct Union1
        {
            [FieldOffset(0)]
            long data;

            /// <summary>
            /// Parts fills the full 24 bytes sequentially, while its nested Inner is a 16-byte
            /// explicit type; Inner is not a member of Parts, so Parts keeps its own size.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=24)]
            internal struct Parts
            {
                long data;

                /// <summary>
                /// Inner's long at offset 0 takes 8 of its 16 bytes, and Size pads the rest.
                /// </summary>
                [NativeCppClass]
                [StructLayout(LayoutKind.Explicit, Size=16)]
                internal struct Inner
                {
                    [FieldOffset(0)]
                    long data;
                } // Inner
            } // Parts
        } // Union1

        [NativeCppClass]
        [UnsafeValueType]
        [StructLayout(LayoutKind.Explicit, Size=24)]
        internal struct Union2
        {
            [FieldOffset(0)]
            long data;

            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=24)]
            internal struct Parts
            {
                long data;

                [NativeCppClass]
                [StructLayout(LayoutKind.Explicit, Size=16)]
                internal struct Inner
                {
                    [FieldOffset(0)]
                    long data;
                } // Inner
            } // Parts
        } // Union2

        [NativeCppClass]
        [UnsafeValueType]
        [StructLayout(LayoutKind.Explicit, Size=24)]
        internal struct Union3
        {
            [FieldOffset(0)]
            long data;

            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=24)]
            internal struct Parts
            {
                long data;

                [NativeCppClass]
                [StructLayout(LayoutKind.Explicit, Size=16)]
                internal struct Inner
                {
                    [FieldOffset(0)]
                    long data;
                } // Inner
            } // Parts
        } // Union3

        [NativeCppClass]
        [UnsafeValueType]
        [StructLayout(LayoutKind.Explicit, Size=24)]
        internal struct Union4
        {
            [FieldOffset(0)]
            long data;

            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=24)]
            internal struct Parts
            {
                long data;

                [NativeCppClass]
                [StructLayout(LayoutKind.Explicit, Size=16)]
                internal struct Inner
                {
                    [FieldOffset(0)]
                    long data;
                } // Inner
            } // Parts
        } // Union4
        /// <summary>
        /// The outer struct's only field; since the unions are types rather than fields, the layout
        /// is this long at offset 0 and 16 bytes of padding.
        /// </summary>
        long data;
    } // tagPROPVARIANT
} // cynotor.audiolib.clr
