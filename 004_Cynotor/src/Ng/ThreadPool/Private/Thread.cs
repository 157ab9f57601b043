/*
 * Implements one pooled worker thread. The constructor registers it with the pool as available and
 * starts a loop that sleeps on WaitHandle. Start stores a worker, wakes the loop and marks the
 * thread busy. After each worker the loop marks the thread available again and arms a 300000 ms
 * idle timer; if that timer expires before the next Start, Stop ends the loop and removes the
 * thread from the pool.
 */
using System.Threading;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.ThreadPool.Private
{
    internal class Thread : IThread, ITimers
    {
        private readonly System.Threading.Thread MyThread;
        private          bool   Running;

        private ManualResetEvent WaitHandle = new ManualResetEvent(false);

        private object SystemReferenceTimer;
        
        private string            ThreadName;
        private ThreadPool.Priority    Priority;
        private ThreadPool.ThreadFunction  Worker;

        public Thread() {
            Running = true;
            MyThread = new System.Threading.Thread(ThreadFunc);
            MyThread.Name = "NG ThreadPool";
            // Registered before the OS thread starts, so SetBusy in the following Start finds it
            // in the available list and moves it to running.
            ThreadPool.Instance.ThreadStarted(this);
            MyThread.Start();
        }

        public void Start(string Name, ThreadPool.Priority Priority, ThreadPool.ThreadFunction Worker)
        {
            this.Worker     = Worker;
            this.ThreadName = Name;
            this.Priority   = Priority;
            // A ManualResetEvent keeps the signal until the loop resets it, so a Start made before
            // the loop reaches WaitOne is not lost.
            WaitHandle.Set();
            SetBusy();
        }

        public void Stop()
        {
            if (SystemReferenceTimer != null) {
                cynotor.ng.timersv2.Cancel(SystemReferenceTimer);
                SystemReferenceTimer = null;
            }
            Running = false;
            WaitHandle.Set();
            ThreadPool.Instance.ThreadStopped(this);
        }

        ThreadPriority GetPriority(ThreadPool.Priority Priority)
        {
            switch (Priority) {
            case ThreadPool.Priority.Lowest:  return ThreadPriority.Lowest;
            case ThreadPool.Priority.Low:     return ThreadPriority.BelowNormal;
            case ThreadPool.Priority.Normal:  return ThreadPriority.Normal;
            case ThreadPool.Priority.High:    return ThreadPriority.AboveNormal;
            case ThreadPool.Priority.Highest: return ThreadPriority.Highest;
            }
            return ThreadPriority.Normal;
        }

        protected void SetBusy()
        {
            if (SystemReferenceTimer != null) {
                cynotor.ng.timersv2.Cancel(SystemReferenceTimer);
                SystemReferenceTimer = null;
            }
            ThreadPool.Instance.SetBusy(this);
        }

        protected void SetAvailable()
        {
            ThreadPool.Instance.SetAvailable(this);
            if (SystemReferenceTimer == null) {
                cynotor.ng.timersv2.Start(300000, this, null, out SystemReferenceTimer);
            }
        }

        protected void ThreadFunc()
        {
            while (Running) {
                WaitHandle.WaitOne();
                // Reset right after waking, so the next WaitOne blocks until another Start or
                // Stop.
                WaitHandle.Reset();

                ThreadPool.ThreadFunction  Worker;

                lock (cynotor.ng.synchronization) {
                    // After Stop, a worker that was handed over but not yet taken still runs once
                    // before the loop ends.
                    if (!Running && this.Worker == null) {
                        break;
                    }
                    Worker = this.Worker;
                    // Cleared under the lock, so each worker is taken exactly once.
                    this.Worker = null;
                }

                if (Worker != null) {
                    MyThread.Priority = GetPriority(Priority);
                    Worker();
                }

                lock (cynotor.ng.synchronization) {
                    if (!Running) {
                        break;
                    }
                    // Runs under the lock, so the pool lists and the idle timer change together
                    // with Running.
                    SetAvailable();
                }
            }
            WaitHandle.Dispose();
            WaitHandle = null;
        }

        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            SystemReferenceTimer = null;
            Stop();
        }
    }
}
