/*
 * Lets code that already holds the global lock on CSynchronization.Instance release it across an
 * await and take it back afterward, inside a using scope. Creation exits the monitor only when the
 * static flag says this class holds it. It always saves and detaches the current function entry
 * and resets trace indent. Disposal re-enters the monitor and restores the saved entry. It keeps
 * the lock only when a guard scope is active and the flag shows no nested use.
 */
using System;
using System.Threading;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.LogTrace._Private;
using Cynotor.Ng.Synchronization1;

namespace Cynotor.Ng.Synchronization1
{
    /// <summary>
    /// If an async-await function wants to do just one or a group of
    /// lock calls, it makes stuff unclear. so making it with a lock/using
    /// We need an object that on creation unlocks the singleton object and on destroy locks it again
    /// While in the middle it's functionEntry's become unclear, so we need also store the actual functionEntry, in use
    /// </summary>
    internal class AsyncAwaitWithinLockObject : IDisposable
    {
        /// <summary>
        /// The function entry that was current at creation, set back as current on dispose so
        /// tracing continues under that caller.
        /// </summary>
        private FunctionEntry? _AssociatedFunctionEntry;
        /// <summary>
        /// Shared by all instances: true while a lock taken in Dispose is still held, telling the
        /// next constructor to exit it.
        /// </summary>
        internal static bool _lockedByThisClass = false;
        #region constructor - unlock the global lock, and get the prev. functionEntry, to use it later
        internal AsyncAwaitWithinLockObject()
        {
            // With no guard scope active, Dispose releases the lock again rather than keeping it.
            if (AsyncAwaitWithinLockGuardObject._guardsActive == 0) {
                cynotor.ng.guard.SendMailToProgrammer("You are using an AsyncAwaitWithinLockObject without using the AsyncAwaitWithinLockGuardObject. Put a \"using (AsyncAwaitWithinLockGuard())\" scope around your async function");
            }
            if (AsyncAwaitWithinLockObject._lockedByThisClass) {
                using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this)) {
                    cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Unlock");
                    AsyncAwaitWithinLockObject._lockedByThisClass = false;
                }

                cynotor.ng.logtrace.indent.Level = 0;
                _AssociatedFunctionEntry = FunctionEntry._CurrentEntry;
                FunctionEntry._CurrentEntry = null;

                // Exits only when the flag shows Dispose entered the monitor earlier.
                Monitor.Exit(CSynchronization.Instance);
                return;
            }
            using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this)) {
            }

            cynotor.ng.logtrace.indent.Level = 0;
            _AssociatedFunctionEntry = FunctionEntry._CurrentEntry;
            FunctionEntry._CurrentEntry = null;
        }
        #endregion

        #region dispose: lock the global lock, and place back that functionEntry again
        void IDisposable.Dispose()
        {
            // Blocks until the lock is free, so code after the await runs under the lock again.
            Monitor.Enter(CSynchronization.Instance);
            using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this)) {
                cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Locked");
                if (_AssociatedFunctionEntry != null) {
                    cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Resuming {0}", _AssociatedFunctionEntry._text);
                    _AssociatedFunctionEntry.ReEntering = true;
                }
                cynotor.ng.logtrace.indent.Push();
                cynotor.ng.logtrace.indent.Push();
                FunctionEntry._CurrentEntry = _AssociatedFunctionEntry;
                // Monitor entry is reentrant, so a still-set flag means this thread now holds it
                // twice and must exit once.
                if (_lockedByThisClass) {
                    cynotor.ng.guard.SendMailToProgrammer("You are using an AsyncAwaitWithinLockObject in a nested way");
                    Monitor.Exit(CSynchronization.Instance);
                    return;
                } else if (AsyncAwaitWithinLockGuardObject._guardsActive == 0) {
                    Monitor.Exit(CSynchronization.Instance);
                    return;
                }
                // Marks the lock as held so the next constructor knows to exit it.
                AsyncAwaitWithinLockObject._lockedByThisClass = true;
            }
        }
        #endregion
    }
}
