/*
 * Declares callbacks that host code implements for locking, indented tracing and string key/value
 * settings.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using System.Diagnostics;
namespace NativeAudio
{
    public interface IEnvironment
    {
        void @Lock();
        void Unlock();
        void PushIndent();
        void PopIndent();
        void Trace(string format, object[] args);
        /// <summary>
        /// The bool result is marshalled as one byte (U1) rather than in the default four-byte
        /// form.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetSetting(string key, out string value);
        void SetSetting(string key, string value);
    }
} // NativeAudio
