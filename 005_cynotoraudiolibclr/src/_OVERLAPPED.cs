/*
 * Opaque 32-byte native C++ value with a nested 8-byte union type.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=32)]
    internal struct _OVERLAPPED
    {
        [NativeCppClass]
        [StructLayout(LayoutKind.Explicit, Size=8)]
        internal struct Union1
        {
            [FieldOffset(0)]
            long data;
            /// <summary>
            /// Parts is nested in Union1 as a type, not overlaid on its long, so the union stays 8
            /// bytes.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct Parts
            {
                int data;
            } // Parts
        } // Union1
        long data;
    } // _OVERLAPPED
} // cynotor.audiolib.clr
