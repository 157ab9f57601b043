// Stand-in for the native audio engine's environment (the C++/CLI NativeAudio.Environment), which
// is not in the source: the engine is a device-bound native library. Start keeps the host's
// IEnvironment; the engine's Lock/Unlock, PushIndent/PopIndent and Trace go to it.
using System;

namespace NativeAudio
{
    public static class Environment
    {
        private static volatile IEnvironment _Host;

        /// <summary>
        /// Keeps the host interface for the engine's locking and tracing. The stand-in has no
        /// engine configuration, so configuration is not read.
        /// </summary>
        public static void Start(IEnvironment host, object configuration)
        {
            _Host = host ?? throw new ArgumentNullException(nameof(host));
        }

        /// <summary>
        /// Without a started host there is nothing to lock, trace or indent, so these do nothing.
        /// </summary>
        public static void Lock()
        {
            _Host?.Lock();
        }

        public static void Unlock()
        {
            _Host?.Unlock();
        }

        public static void PushIndent()
        {
            _Host?.PushIndent();
        }

        public static void PopIndent()
        {
            _Host?.PopIndent();
        }

        public static void Trace(string format, params object[] args)
        {
            _Host?.Trace(format, args ?? Array.Empty<object>());
        }
    }
}
