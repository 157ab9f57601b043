/*
 * Keeps all timers in one unsorted list and serves them from a single background loop. Start adds
 * a timer whose end is the current tick count plus its timeout, and wakes the loop when the new
 * timer becomes the earliest. Cancel removes a timer and Restart pushes its end out from now; each
 * wakes the loop when the earliest timer is affected. The loop runs on a pool thread started by
 * Init and waits on an AutoResetEvent until the earliest end. Then, under
 * cynotor.ng.synchronization, it reschedules or removes that timer and calls its ITimers.Expired.
 * Exit sets a flag and wakes the loop so it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;

using static cynotor.ng;

namespace Cynotor.Ng.TimersV2
{
    /// <summary>
    /// Singleton timer service. All timers live in one list scanned by a single background thread;
    /// callers are expected to hold cynotor.ng.synchronization when starting, cancelling or
    /// restarting.
    /// </summary>
    public class CTimers
    {
        private class GetFirstExpiringTimerException : System.Exception
        {
            public int LastAddThreadID { get; private set; }
            public int LastRemoveThreadID { get; private set; }

            public GetFirstExpiringTimerException(
                int          LastAddThreadID,
                int          LastRemoveThreadID,
                string       Message,
                Exception    InnerException) : base(Message, InnerException) {
                this.LastAddThreadID    = LastAddThreadID;
                this.LastRemoveThreadID = LastRemoveThreadID;
            }
        }

        /// <summary>
        /// One scheduled timer. _End is an absolute safetickcount.TickCount value in milliseconds;
        /// _Timeout is kept so repeating timers and Restart can compute a new end from the current
        /// tick.
        /// </summary>
        internal class TTimer
        {
            internal System.Type  _CallingType     { get; set; }
            public   ITimers      _Interface       { get; set; }
            public   object       _ClientReference { get; set; }

            public uint           _Timeout         { get; set; }
            public ulong          _End             { get; set; }
            public bool           _Repeating       { get; set; }
        }


        public static CTimers Instance { get { return instance; } }

        private static readonly CTimers instance = new CTimers();

        private List<TTimer>   ActiveTimers      = new List<TTimer>();

        /// <summary>
        /// Auto-reset: a Set made while the loop is busy is kept until the next wait, which then
        /// returns at once, and each wait consumes one signal.
        /// </summary>
        private System.Threading.AutoResetEvent ThreadTrigger = new System.Threading.AutoResetEvent(false);

        private bool           StopThread        = false;


        private CTimers() {}


        private void TimerThread()
        {
            // A wait of -1 ms has no limit; it is used while no timer exists.
            TimeSpan Timeout = TimeSpan.FromMilliseconds(-1);
            TTimer PreviousTimer = null;
            TTimer CurrentTimer  = null;

            while (true) {
                // Waits outside the lock so Start, Cancel and Restart can run meanwhile; true
                // means signaled, false means the wait timed out.
                bool WaitResult = ThreadTrigger.WaitOne(Timeout);

                lock (cynotor.ng.synchronization) {
                    using (CLogTrace.FwFunctionEntry(Activity.Timers)) {
                        if (StopThread) {
                            cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Thread stopped");
                            return;
                        }

                        if (WaitResult) {
                            cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Thread was signaled");
                            // A signal only means the timer set changed, so nothing fires here;
                            // the wait time is recomputed below.
                            CurrentTimer = GetFirstExpiringTimer();
                        } else {
                            CurrentTimer = GetFirstExpiringTimer();

                            // A timeout fires a timer only if the earliest timer is still the one
                            // the wait was computed for. If Restart moved that timer behind
                            // another one, no signal was sent, so in that case the loop just
                            // recomputes the wait.
                            if (PreviousTimer == CurrentTimer) {
                                if (PreviousTimer._End == safetickcount.TickCount) {
                                    cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer expired (exact)");
                                } else if (PreviousTimer._End < safetickcount.TickCount) {
                                    cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer expired {0} ms. too early", safetickcount.TickCount - PreviousTimer._End);
                                } else {
                                    cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer expired {0} ms. too late", PreviousTimer._End - safetickcount.TickCount);
                                }
                                if (PreviousTimer._Repeating) {
                                    cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Repeating timer, update the endtime");
                                    // The next end counts from now, not from the old end. Example:
                                    // timeout 1000 handled at tick 5003 gives a new end of 6003.
                                    PreviousTimer._End = safetickcount.TickCount + PreviousTimer._Timeout;
                                } else {
                                    cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "No repeating timer, remove it");
                                    // Recorded for the report in GetFirstExpiringTimer.
                                    LastRemoveThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
                                    ActiveTimers.Remove(PreviousTimer);
                                }
                                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Timers, "SystemReference",  PreviousTimer.GetHashCode());
                                // Called while the lock is held, with the TTimer itself as the
                                // system reference. The callback may start or cancel timers, so
                                // the earliest timer is looked up again afterwards.
                                PreviousTimer._Interface.Expired(PreviousTimer, PreviousTimer._ClientReference);
                                CurrentTimer = GetFirstExpiringTimer();
                            } else {
                                // do nothing: the timer thread still knows about the right timeout
                            }
                        }

                        if (CurrentTimer == null) {
                            Timeout = TimeSpan.FromMilliseconds(-1);
                            cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "No timers left");
                        } else {
                            ulong CurrentTickCount = safetickcount.TickCount;
                            // An overdue timer gives a zero wait, so the loop comes straight back
                            // and fires it.
                            if (CurrentTimer._End < CurrentTickCount) {
                                Timeout = TimeSpan.FromMilliseconds(0);
                                cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Expire immediately");
                            } else {
                                // Example: end 12000 at tick 11750 waits 250 ms; an end equal to
                                // the tick gives 0 ms.
                                Timeout = TimeSpan.FromMilliseconds(CurrentTimer._End - CurrentTickCount);
                                cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Next timer will expire in: {0} for {1}", Timeout.ToString(), CurrentTimer._Interface != null ? CurrentTimer._Interface.GetType().ToString() : "-");
                            }
                        }

                        // Remembered so the next timeout can check whether the earliest timer is
                        // still the same one.
                        PreviousTimer = CurrentTimer;
                    }
                }
            }
        }

        private int LastAddThreadID    { get; set; }
        private int LastRemoveThreadID { get; set; }

        /// <summary>
        /// Linear scan: finds the smallest end, then the first timer in list order with that end,
        /// so ties go to the timer added first. Returns null for an empty list. Any exception, such
        /// as the list changing during the scan, is reported with the last adding and removing
        /// thread ids and also gives null.
        /// </summary>
        private TTimer GetFirstExpiringTimer()
        {
            try {
                if (0 == ActiveTimers.Count) {
                    return null;
                }
                ulong iMinTime = ActiveTimers.Min(y => y._End);

                return ActiveTimers.First(x => x._End == iMinTime);
            } catch (Exception e) {
                cynotor.ng.guard.SendMailToProgrammer("A thread read/wrote without locking. LastAddThreadId:{0}, LastRemoveThreadId:{1}, exception:{2}", LastAddThreadID, LastRemoveThreadID, e.ToString());
                return null;
            }
        }


        internal bool Init()
        {
            StopThread = false;
            // The pool thread stays occupied by TimerThread until Exit makes the loop return.
            cynotor.ng.threadpool.StartThread("TimersV2", () => { this.TimerThread(); } );
            return true;
        }

        internal void Exit()
        {
            // Flag first, then signal: the loop checks the flag under the lock right after it
            // wakes.
            StopThread = true;
            ThreadTrigger.Set();
        }

        /// <summary>
        /// NoInlining keeps this method as its own frame, so StackFrame(1) below is the caller of
        /// Start.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start(uint Timeout, ITimers Interface, object ClientReference, out object SystemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Timers)) {
                StackFrame  CallingFrame = null;

                CallingFrame = new StackFrame(1);

                // Non-repeating overload; the caller's declaring type becomes the timer's
                // _CallingType.
                Start(CallingFrame.GetMethod().DeclaringType, Timeout, false, Interface, ClientReference, out SystemReference);
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start(uint Timeout, bool Repeating, ITimers Interface, object ClientReference, out object SystemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Timers)) {
                StackFrame  CallingFrame = null;

                CallingFrame = new StackFrame(1);

                Start(CallingFrame.GetMethod().DeclaringType, Timeout, Repeating, Interface, ClientReference, out SystemReference);
            }
        }

        private void Start(System.Type CallingType, uint Timeout, bool Repeating, ITimers Interface, object ClientReference, out object SystemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Timers)) {
                TTimer      Timer;
                TTimer      CurrentExpiringTimer;

                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Timers, "CallingType    ", CallingType);

                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Timers, "Timeout        ", Timeout);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Timers, "Repeating      ", Repeating);

                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Timers, "Interface      ", Interface.GetHashCode());

                Timer = new TTimer() {
                    _CallingType     = CallingType,
                    _Interface       = Interface,
                    _ClientReference = ClientReference,
                    _Timeout         = Timeout,
                    _Repeating       = Repeating
                };

                if (CallingType != null)
                {
                    // A nested type is replaced by its enclosing type, one level only; the timer
                    // already holds the unreplaced type.
                    if (CallingType.DeclaringType != null)
                    {
                        CallingType = CallingType.DeclaringType;
                    }

                    TTimer CurrentTimer = ActiveTimers.FirstOrDefault(x => x._CallingType != CallingType && x._Interface == Interface );
                    if (CurrentTimer != null)
                    {
                        string CurrentString      = CurrentTimer._CallingType.FullName;
                        string NewString          = CallingType.FullName;
                    }
                }

                /*
                 * The End in this timer will be used to insert it in the list.
                 * Calling Start with Timeout = 0 should result in there being an immediate expiring timer
                 */
                Timer._End = safetickcount.TickCount + Timeout;

                // Looked up before the add, so the comparison below tells whether the new timer
                // becomes the first to expire.
                CurrentExpiringTimer = GetFirstExpiringTimer();
                LastAddThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
                // This check only reports; the timer is added whether or not the calling thread
                // holds the lock.
                if (!Synchronization.IsLocked) {
                    lock (cynotor.ng.synchronization) {
                        guard.SendMailToProgrammer("Starting timer without framework being locked. Stacktrace:{0}", Environment.StackTrace);
                    }
                }
                ActiveTimers.Add(Timer);

                // A timer with the same end as the current earliest does not wake the loop. It is
                // picked up when the loop looks again after firing that timer.
                if (CurrentExpiringTimer == null ||
                    Timer._End < CurrentExpiringTimer._End)
                {
                    cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer thread triggered");
                    ThreadTrigger.Set();
                }

                // The TTimer itself is the handle callers pass to Cancel and Restart.
                SystemReference = Timer;

                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Timers, "SystemReference", SystemReference.GetHashCode());

            }
        }

        public void Cancel(object SystemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Timers)) {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Timers, "SystemReference", SystemReference?.GetHashCode());

                TTimer Timer = SystemReference as TTimer;

                // A null reference, a foreign object, or a one-shot timer that already fired fails
                // this test and is only reported.
                if (!ActiveTimers.Contains(Timer)) {
                    guard.SendMailToProgrammer("Canceling a timer that is not running is not a nice thing to do ({0})", SystemReference?.GetHashCode());
                    return;
                }

                // Looked up before removing. The loop is woken only if it was waiting for this
                // timer; otherwise its wait time is still right.
                TTimer CurrentExpiringTimer = GetFirstExpiringTimer();
                LastRemoveThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
                if (!Synchronization.IsLocked) {
                    lock (cynotor.ng.synchronization) {
                        guard.SendMailToProgrammer("Cancelling timer without framework being locked. Stacktrace:{0}", Environment.StackTrace);
                    }
                }

                ActiveTimers.Remove(Timer);
                if (CurrentExpiringTimer == Timer)
                {
                    cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer thread triggered");
                    ThreadTrigger.Set();
                }
            }
        }

        /// <summary>
        /// Also clears the caller's variable, even when the cancel was only reported.
        /// </summary>
        public void Cancel(ref object SystemReference)
        {
            Cancel(SystemReference);
            SystemReference = null;
        }

        public void Restart(object SystemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Timers)) {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Timers, "SystemReference", SystemReference?.GetHashCode());

                TTimer Timer = SystemReference as TTimer;

                if (!ActiveTimers.Contains(Timer)) {
                    guard.SendMailToProgrammer("Restarting a timer that is not running is not a nice thing to do");
                    return;
                }
                if (!Synchronization.IsLocked) {
                    lock (cynotor.ng.synchronization) {
                        guard.SendMailToProgrammer("Restarting timer without framework being locked. Stacktrace:{0}", Environment.StackTrace);
                    }
                }
                // The new end counts from now with the original timeout, whether the timer repeats
                // or not.
                Timer._End = safetickcount.TickCount + Timer._Timeout;

                TTimer CurrentExpiringTimer = GetFirstExpiringTimer();
                // Wakes the loop only when the restarted timer is now the earliest. If it was the
                // earliest and moved behind another, the loop finds that out at its next timeout.
                if (CurrentExpiringTimer == Timer)
                {
                    cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer thread triggered");
                    ThreadTrigger.Set();
                }
            }
        }
    }
}
