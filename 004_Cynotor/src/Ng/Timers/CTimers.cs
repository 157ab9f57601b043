/*
 * Runs every client timer in the process on one background thread, through a single shared
 * instance. Callers start, stop and restart timers keyed by ClientReference, and each timer holds
 * an absolute deadline in safetickcount ticks. Each change to the list happens under the
 * synchronization lock and sets an AutoResetEvent when the earliest deadline may have moved. The
 * thread waits on that event for the time left on the earliest timer. On a timeout it calls that
 * timer's ITimersExpiry callback, then re-arms the timer if it repeats or removes it otherwise.
 * Init must run before any timer can fire, and Exit stops the thread and joins it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static cynotor.ng;

namespace Cynotor.Ng.Timers
{
  using LogTrace;

  // RULES:
  // Threading:	One thread is used to manage all timers (one per instance of the library in a process)  
  //    On Framework open: Create thread
  //    On Timer start:    Signal thread to let it recheck the timeout. 
  // If thread started, it is in an infinite loop that goes like this:
  //    Wait for timeout
  //      Activate function callback for timeout
  // If recheck is signaled, then ignore the timeout and recheck it

  public class CTimers
  {
    private static CTrace trace { get { return logtrace.trace; } }

    /// <summary>
    /// End is the absolute tick at which the timer fires, computed as the tick count plus Timeout;
    /// Timeout is kept to re-arm repeating timers.
    /// </summary>
    internal class TTimer
    {
      public ITimers iTimers { get; set; }
      public object ClientReference { get; set; }
      public UInt32 Timeout { get; set; }
      public UInt64 End { get; set; }
      public bool Repeating { get; set; }
    }

    private Thread TheTimerThread = null;

    /// <summary>
    /// Unsorted; read and changed only under the synchronization lock, and GetFirstExpiringTimer
    /// scans it for the smallest End.
    /// </summary>
    private List<TTimer> ActiveTimers = new List<TTimer>();
    /// <summary>
    /// Auto-reset, so several Set calls made before the thread waits wake it only once; that is
    /// enough because the thread recomputes its wait from the whole list.
    /// </summary>
    private AutoResetEvent ThreadTrigger = new AutoResetEvent(false);  // Signalled state as false.
    /// <summary>
    /// The timer thread reads this under the lock after each wake-up; Exit sets it and then
    /// signals, so the thread returns without waiting for a deadline.
    /// </summary>
    private bool StopThread = false;

    private static readonly CTimers instance = new CTimers();

    public static CTimers Instance
    {
      get
      {
        return instance;
      }
    }

    private CTimers()
    {
    }

    internal bool Init()
    {
      StopThread = false;

      TheTimerThread = new Thread(new ThreadStart(TimerThread));
      TheTimerThread.Start();
      TheTimerThread.Name = "Framework Timer thread";

      return true;
    }

    /// <summary>
    /// Expects Init to have run, since it joins the thread that Init created; it blocks until that
    /// thread leaves its loop, so a callback that is still running delays the return.
    /// </summary>
    internal void Exit()
    {
      StopThread = true;
      ThreadTrigger.Set();

      TheTimerThread.Join();
    }

    public void StartTimer(ITimers iTimers, object ClientReference, UInt32 Timeout)
    {
      StartTimer(iTimers, ClientReference, Timeout, false);
    }

    public void StartTimer(ITimers iTimers, object ClientReference, UInt32 Timeout, bool Repeating)
    {
      if (ClientReference == null)
      {
        throw new Exception("ClientReference null is not a valid value");
      }

      // The list is read and changed under the lock, as in the timer thread.
      lock(synchronization)
      {

      // Timers are matched by reference equality, because == on object compares references;
      // starting a second time with the same object throws instead of replacing the timer.
      TTimer GotIt = ActiveTimers.SingleOrDefault(x => x.ClientReference == ClientReference);
      if (GotIt != null)
      {
        throw new Exception(String.Format("Timer with clientreference {0} already started", ClientReference));
      }

      TTimer t = new TTimer
        {
          iTimers = iTimers,
          ClientReference = ClientReference,
          Timeout = Timeout,
          Repeating = Repeating,
        };

      // Example: a tick count of 10000 and a Timeout of 250 give End 10250.
      t.End = safetickcount.TickCount + Timeout;

      using (CLogTrace.FwFunctionEntry(Activity.Timers))
      {
        // The earliest timer is taken before the add, so the thread is woken only when the new
        // timer will fire first; otherwise its current wait still ends at the right moment.
        TTimer FirstExpiringTimer = GetFirstExpiringTimer();

        // Add it on the list
        ActiveTimers.Add(t);

        // If it is the first added timer or expires before the rest, kick the thread!
        if (FirstExpiringTimer == null || t.End < FirstExpiringTimer.End)
        {
          trace.FwTrace(Activity.Timers, "Timer thread triggered");
          ThreadTrigger.Set();
        }
      }
      }
    }

    public void StopTimer(object ClientReference)
    {
      lock(synchronization)
      {

      using (CLogTrace.FwFunctionEntry(Activity.Timers))
      {
        TTimer GotIt = ActiveTimers.SingleOrDefault(x => x.ClientReference == ClientReference);
        if (GotIt != null)
        {
          TTimer FirstExpiringTimer = GetFirstExpiringTimer();

          ActiveTimers.Remove(GotIt);

          // Only removing the timer the thread is waiting on changes its wake-up time, so only
          // then is the thread signalled.
          if (FirstExpiringTimer == GotIt)
          {
            trace.FwTrace(Activity.Timers, "Timer thread triggered");
            ThreadTrigger.Set();
          }
        }
        else
        {
          throw new Exception("It is not very nice to stop a timer that is not running");
        }

      }
      }
    }

    /// <summary>
    /// Single throws when no timer has this ClientReference. If the timer is still the earliest
    /// after its deadline moves, the thread is signalled so it waits longer. If another timer is
    /// now earlier, the thread wakes at the old deadline, finds a different first timer and fires
    /// nothing.
    /// </summary>
    public void RestartTimer(object ClientReference)
    {
      lock (synchronization)
      {
        TTimer theTimer = ActiveTimers.Single(x => x.ClientReference == ClientReference);
        theTimer.End = safetickcount.TickCount + theTimer.Timeout;

        TTimer FirstExpiringTimer = GetFirstExpiringTimer();
        if (FirstExpiringTimer == theTimer)
        {
          ThreadTrigger.Set();
        }
      }
    }

    /// <summary>
    /// Sets the new deadline from the given Timeout but keeps the stored Timeout, so a repeating
    /// timer re-arms with its original interval after its next expiry.
    /// </summary>
    public void RestartTimer(object ClientReference, UInt32 Timeout)
    {
      lock (synchronization)
      {
        TTimer theTimer = ActiveTimers.Single(x => x.ClientReference == ClientReference);
        theTimer.End = safetickcount.TickCount + Timeout;

        TTimer FirstExpiringTimer = GetFirstExpiringTimer();
        if (FirstExpiringTimer == theTimer || theTimer.End < FirstExpiringTimer.End)
        {
          ThreadTrigger.Set();
        }
      }
    }

    public bool IsTimerRunning(object ClientReference)
    {
      lock (synchronization)
      {
        TTimer theTimer = ActiveTimers.SingleOrDefault(x => x.ClientReference == ClientReference);
        return theTimer != null;
      }
    }

    private void TimerThread()
    {
      // A wait of -1 ms is infinite and is used while no timer is active.
      TimeSpan ThreadTimeout = TimeSpan.FromMilliseconds(-1);
      TTimer FirstExpiringTimer = null;
      // The timer the current wait was computed for; a timeout fires a timer only if it is still
      // the earliest one, because a restart can move a deadline without sending a signal.
      TTimer PreviousFirstExpiringTimer = null;

      while (true)
      {
        // True when signalled by a list change or by Exit, false when the wait timed out.
        bool TimeOutOrSignalResult = ThreadTrigger.WaitOne(ThreadTimeout);

        // Everything after the wake-up runs under the lock, including the expiry callback. Other
        // threads calling Start or Stop wait until the lock is released, while the callback itself
        // can call them because the lock is reentrant on the same thread.
        lock(synchronization)
        {
      using (CLogTrace.FwFunctionEntry(Activity.Timers))
      {
          if (StopThread)
          {
            trace.FwTrace(Activity.Timers, "Thread stopped");
            return;
          }

          if (TimeOutOrSignalResult == true)
          {
            trace.FwTrace(Activity.Timers, "Thread was signaled");

            // Signalled, something changed Add or Remove
            FirstExpiringTimer = GetFirstExpiringTimer();
          }
          else
          {
            FirstExpiringTimer = GetFirstExpiringTimer();

            if (PreviousFirstExpiringTimer == FirstExpiringTimer)
            {
              if (PreviousFirstExpiringTimer.End == safetickcount.TickCount) trace.FwTrace(Activity.Timers, "Timer expired (exact)");
              else if (PreviousFirstExpiringTimer.End < safetickcount.TickCount) trace.FwTrace(Activity.Timers, "Timer expired {0} ms. too early", safetickcount.TickCount - PreviousFirstExpiringTimer.End);
              else trace.FwTrace(Activity.Timers, "Timer expired {0} ms. too late", PreviousFirstExpiringTimer.End - safetickcount.TickCount);

              // The next deadline counts from the current tick, not from the previous End, so a
              // late expiry shifts all later ones rather than being caught up.
              if (PreviousFirstExpiringTimer.Repeating)
              {
                trace.FwTrace(Activity.Timers, "Repeating timer, update the endtime");
                PreviousFirstExpiringTimer.End = safetickcount.TickCount + PreviousFirstExpiringTimer.Timeout;
              }
              else
              {
                trace.FwTrace(Activity.Timers, "No repeating timer, remove it");
                ActiveTimers.Remove(PreviousFirstExpiringTimer);
              }

              // Signal the user.
              // Notify using thread based callbacks. This is ugly, BUT somehow safe from multi threaded
              // scenarios.
              PreviousFirstExpiringTimer.iTimers.ITimersExpiry(PreviousFirstExpiringTimer.ClientReference);

              // recalculate the first expiring timer BUT it might have been removed already by the user
              FirstExpiringTimer = GetFirstExpiringTimer();
            }
          }

          if (FirstExpiringTimer == null)
          {
            ThreadTimeout = TimeSpan.FromMilliseconds(-1);
            trace.FwTrace(Activity.Timers, "No timers left");
          }
          else
          {
            UInt64 Now = safetickcount.TickCount;

            // A deadline already passed gives a zero wait, so the next WaitOne times out at once
            // and the timer fires on the next pass; for example, End 1500 and Now 1200 give a 300
            // ms wait.
            if (FirstExpiringTimer.End < Now)
            {
              ThreadTimeout = TimeSpan.FromMilliseconds(0);
              trace.FwTrace(Activity.Timers, "Expire immediately");
            }
            else
            {
              ThreadTimeout = TimeSpan.FromMilliseconds(FirstExpiringTimer.End - Now);
              trace.FwTrace(Activity.Timers, "Next timer will expire in: {0} for {1}", ThreadTimeout.ToString(), FirstExpiringTimer.ClientReference);
            }
          }

          PreviousFirstExpiringTimer = FirstExpiringTimer;

        }
        }
      }
    }

    /// <summary>
    /// Must be called under the lock. Returns null for an empty list; when End values are equal,
    /// the timer added first wins, since First scans in list order.
    /// </summary>
    private TTimer GetFirstExpiringTimer()
    {

      if (ActiveTimers.Count == 0)
        return null;

      UInt64 iMinTime = ActiveTimers.Min(y => y.End);
      return ActiveTimers.First(x => x.End == iMinTime);
    }
  }
}
