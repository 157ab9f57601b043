/*
 * Tracks how many guard objects exist in a static counter. On Dispose it releases the monitor on
 * CSynchronization.Instance, but only when AsyncAwaitWithinLockObject._lockedByThisClass is set,
 * and it clears that flag and resets trace indentation before the exit.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using static cynotor.ng;

namespace Cynotor.Ng.Synchronization1
{
    internal class AsyncAwaitWithinLockGuardObject : IDisposable
    {
        internal static int _guardsActive = 0;

        internal AsyncAwaitWithinLockGuardObject() {
            using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this)) {
                _guardsActive++;
            }
        }

        void IDisposable.Dispose() {
            _guardsActive--;

            if (AsyncAwaitWithinLockObject._lockedByThisClass) {
                using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this)) {
                    AsyncAwaitWithinLockObject._lockedByThisClass = false;
                    logtrace.indent.Level = 0;
                    logtrace.FwTrace(Activity.Synchronization, "Unlock");
                }
                // Runs after the trace scope closes, so the Unlock trace is written while the lock
                // is still held.
                Monitor.Exit(CSynchronization.Instance);
            } else {
                using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this)) {
                }
            }
        }
    }
}
