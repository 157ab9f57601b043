/*
 * Opaque 24-byte native C++ value with four nested union types, each nesting Parts, Inner and
 * Members types three levels down; none of them is a field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=24)]
    internal struct tagVARIANT
    {
        /// <summary>
        /// Union1 to Union4 share one shape: 24 bytes, explicit layout, a long at offset 0; as
        /// declared types they leave the outer struct's layout untouched.
        /// </summary>
        [NativeCppClass]
        [UnsafeValueType]
        [StructLayout(LayoutKind.Explicit, Size=24)]
        internal struct Union1
        {
            [FieldOffset(0)]
            long data;

            /// <summary>
            /// Parts is sequential and sized to the full 24 bytes of its union, but because it is a
            /// nested type it does not overlay the union's long.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=24)]
            internal struct Parts
            {
                long data;

                /// <summary>
                /// Inner is 16 bytes with explicit layout, a long at offset 0 and 8 bytes of
                /// padding; it is not a member of Parts.
                /// </summary>
                [NativeCppClass]
                [StructLayout(LayoutKind.Explicit, Size=16)]
                internal struct Inner
                {
                    [FieldOffset(0)]
                    long data;

                    /// <summary>
                    /// Members is a sequential 16-byte type whose long fills 8 bytes; Size supplies
                    /// the other 8.
                    /// </summary>
                    [NativeCppClass]
                    [StructLayout(LayoutKind.Sequential, Size=16)]
                    internal struct Members
                    {
                        long data;
                    } // Members
                } // Inner
            } // Parts
        } // Union1

        /// <summary>
        /// Same shape and sizes as Union1: 24, 24, 16 and 16 bytes down the nesting.
        /// </summary>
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

                    [NativeCppClass]
                    [StructLayout(LayoutKind.Sequential, Size=16)]
                    internal struct Members
                    {
                        long data;
                    } // Members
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

                    [NativeCppClass]
                    [StructLayout(LayoutKind.Sequential, Size=16)]
                    internal struct Members
                    {
                        long data;
                    } // Members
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

                    [NativeCppClass]
                    [StructLayout(LayoutKind.Sequential, Size=16)]
                    internal struct Members
                    {
                        long data;
                    } // Members
                } // Inner
            } // Parts
        } // Union4
        /// <summary>
        /// The outer struct's only field; its layout is this long at offset 0, followed by 16 bytes
        /// of padding to reach Size=24.
        /// </summary>
        long data;
    } // tagVARIANT
} // cynotor.audiolib.clr
