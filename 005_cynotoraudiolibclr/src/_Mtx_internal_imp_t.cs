/*
 * Opaque 80-byte native C++ value with a nested 64-byte union type.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace cynotor.audiolib.clr
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=80)]
    internal struct _Mtx_internal_imp_t
    {
        /// <summary>
        /// Union1 is a type, not a field, so its 64 bytes do not count toward the outer 80.
        /// </summary>
        [NativeCppClass]
        [UnsafeValueType]
        [StructLayout(LayoutKind.Explicit, Size=64)]
        internal struct Union1
        {
            [FieldOffset(0)]
            long data;
        } // Union1

        long data;
    } // _Mtx_internal_imp_t
} // cynotor.audiolib.clr
