/*
 * Opaque 8-byte native C++ value; its one long field exactly fills the declared size.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
namespace CrtSupport
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct LanguageSupport
    {
        long data;
    } // LanguageSupport
} // CrtSupport
