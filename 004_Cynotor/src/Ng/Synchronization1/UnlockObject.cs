/*
 * Temporarily gives up the framework monitor so the current thread can do synchronous work, then
 * takes it back. The constructor exits CSynchronization.Instance once per counted LockObject
 * entry, then once per remaining native hold, and records both counts. Dispose re-enters the same
 * number of times and restores LockObject._RecursionCount. It also detaches the current trace
 * function entry, and Dispose reattaches it marked as re-entering. Construct and dispose on the
 * same thread, one at a time.
 */
using System;
using System.Threading;
using Cynotor.Ng.LogTrace;
using static cynotor.ng;

namespace Cynotor.Ng.Synchronization1
{
    internal class UnlockObject : IDisposable
    {
        /// <summary>
        /// Per thread, so the nesting check only sees unlock objects of the calling thread.
        /// </summary>
        [ThreadStatic]
        private static UnlockObject _CurrentlyActiveUnlockObject = null;

		/// <summary>
		/// Shared across threads and bumped on each unlock; the value is only logged.
		/// </summary>
		internal static uint _StackResumeId = 10;
        private LogTrace._Private.FunctionEntry _AssociatedFunctionEntry;
        private int _RecursionCount = 0;
        private int _RecursionCountNative = 0;

        internal UnlockObject() {
            if (LockObject._RecursionCount == 0) {
                guard.SendMailToProgrammer("Trying to unlock something that is not locked at all, please correct this");
            }
            if (_CurrentlyActiveUnlockObject != null) {
                guard.SendMailToProgrammer("Nested unlock's are not allowed, please correct this"); 
            }
            _CurrentlyActiveUnlockObject = this;

            _AssociatedFunctionEntry = LogTrace._Private.FunctionEntry._CurrentEntry;
            // Cleared so traces written while unlocked are not attributed to the suspended
            // function; Dispose puts it back.
            LogTrace._Private.FunctionEntry._CurrentEntry = null;
			using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this)) {
				_StackResumeId++;
				logtrace.FwTraceFunctionParameter(Activity.Synchronization, "ManagedThreadId", Thread.CurrentThread.ManagedThreadId);
				logtrace.FwTraceFunctionParameter(Activity.Synchronization, "StackResumeId  ", _StackResumeId);
				logtrace.FwTraceFunctionParameter(Activity.Synchronization, "_RecursionCount", LockObject._RecursionCount);
				logtrace.FwTrace(Activity.Synchronization, "Unlocking thread for synchronous work");
			}
            // Saved before zeroing, because Dispose needs it both for re-entering and for
            // restoring the shared counter.
            _RecursionCount = LockObject._RecursionCount;

            logtrace.indent.Level = 0;
            LockObject._RecursionCount = 0;
            for (int i = 0; i < _RecursionCount; i++) {
                Monitor.Exit(CSynchronization.Instance);
            }
            _RecursionCountNative = 0;
            // Holds not counted by LockObject, for example lock statements, are released until
            // synchronization is no longer entered. Example: a count of 2 plus one lock statement
            // gives two exits above, _RecursionCountNative 1 here, and three enters in Dispose.
            while (Monitor.IsEntered(synchronization)) {
                _RecursionCountNative++;
                Monitor.Exit(CSynchronization.Instance);
            }
        }

        public void Dispose() {
            for (int i = 0; i < _RecursionCount; i++) {
                Monitor.Enter(CSynchronization.Instance);
            }
            LockObject._RecursionCount = _RecursionCount;

            // Re-entered after the counted holds; both loops only add entries, so the thread ends
            // with the same total it had before unlocking.
            for (int i = 0; i < _RecursionCountNative; i++) {
                Monitor.Enter(CSynchronization.Instance);
            }
            _RecursionCountNative = 0;

            _CurrentlyActiveUnlockObject = null;
			using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this)) {
				logtrace.FwTraceFunctionParameter(Activity.Synchronization, "ManagedThreadId", Thread.CurrentThread.ManagedThreadId);
				logtrace.FwTraceFunctionParameter(Activity.Synchronization, "StackResumeId  ", _StackResumeId);
				logtrace.FwTraceFunctionParameter(Activity.Synchronization, "_RecursionCount", _RecursionCount);
				logtrace.FwTrace(Activity.Synchronization, "Re-locked thread after synchronous work");
				if (_AssociatedFunctionEntry != null) {
		            logtrace.FwTrace(Activity.Synchronization, "Resuming {0}", _AssociatedFunctionEntry._text);
		        }
				logtrace.indent.Push();
		        _RecursionCount = 0;
				logtrace.indent.Push();
			}
            // Only when a function entry was active at unlock time; otherwise the current entry
            // stays null.
            if (_AssociatedFunctionEntry != null) {
                _AssociatedFunctionEntry.ReEntering = true;
                LogTrace._Private.FunctionEntry._CurrentEntry = _AssociatedFunctionEntry;
            }
        }

        /// <summary>
        /// Logs one line per stack frame, innermost first, until a frame has no method, which is
        /// logged as root; any exception is only logged.
        /// </summary>
        static void TraceCurrentFunctionStack()
        {
            try {
                using (CLogTrace.FwFunctionEntry(Activity.Synchronization)) {
                    int i = 0;
                    while (true) {
                        System.Diagnostics.StackFrame Frame = new System.Diagnostics.StackFrame(i++);
                        if (Frame == null) break;
                        if (Frame.GetMethod() != null && Frame.GetMethod().DeclaringType != null) {
                            logtrace.FwTrace(Activity.Synchronization, Frame.GetMethod().DeclaringType.FullName + ":" + Frame.GetMethod().Name);
                        } else if (Frame.GetMethod() != null) {
                            logtrace.FwTrace(Activity.Synchronization, "global scope:" + Frame.GetMethod().Name);
                        } else {
                            logtrace.FwTrace(Activity.Synchronization, "root");
                            break;
                        }
                    }
                }
            } catch (Exception e) {
                logtrace.FwTrace(Activity.Synchronization, "Exception: " + e.Message);
            }
        }
    }
}
