/*
 * StartThread picks the most recently available thread or creates a new one, and hands it the
 * worker. Each Private.Thread then moves itself between the two lists through SetBusy,
 * SetAvailable and ThreadStopped. Exit stops every listed thread: idle loops end at once, and busy
 * ones end after their current worker.
 */
using System.Collections.Generic;
using System.Threading;

namespace Cynotor.Ng.ThreadPool
{
    /// <summary>
    /// Reusable worker threads. A thread is in AvailableThreads while idle and in RunningThreads
    /// while executing a worker; membership changes are made under cynotor.ng.synchronization.
    /// </summary>
    public class ThreadPool
    {
        public enum Priority {
            Lowest,
            Low,
            Normal,
            High,
            Highest
        }

        public delegate void ThreadFunction();


        internal static readonly ThreadPool Instance = new ThreadPool();

        readonly LinkedList<Private.Thread>  AvailableThreads = new LinkedList<Private.Thread>();
        readonly LinkedList<Private.Thread>  RunningThreads   = new LinkedList<Private.Thread>();
        

        private ThreadPool()
        {}

        internal bool Init()
        {
            return true;
        }

        internal void Exit()
        {
            // Snapshot first, because Stop calls ThreadStopped, which removes the thread from
            // these lists, and changing a LinkedList while enumerating it throws.
            List<Private.Thread> AllThreads = new List<Private.Thread>();
            
            lock (cynotor.ng.synchronization) {
                foreach (var T in AvailableThreads) {
                    AllThreads.Add(T);
                }
                foreach (var T in RunningThreads) {
                    AllThreads.Add(T);
                }
                foreach (var T in AllThreads) {
                    T.Stop();
                }
            }
        }
        
        internal void SetBusy(Private.Thread Thread)
        {
            // Moves only a thread that is listed as available; a call for any other thread changes
            // nothing.
            if (AvailableThreads.Remove(Thread))
            {
                RunningThreads.AddLast(Thread);
            }
        }

        internal void SetAvailable(Private.Thread Thread)
        {
            if (RunningThreads.Remove(Thread))
            {
                AvailableThreads.AddLast(Thread);
            }
        }

        internal void ThreadStarted(Private.Thread Thread)
        {
            AvailableThreads.AddLast(Thread);
        }

        internal void ThreadStopped(Private.Thread Thread)
        {
            AvailableThreads.Remove(Thread);
            RunningThreads.Remove(Thread);
        }




        public void StartThread(string name, ThreadFunction worker)
        {
            StartThread(name, Priority.Normal, worker);
        }

        public void StartThread(string name, Priority priority, ThreadFunction worker)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.ThreadPool)) {
                lock (cynotor.ng.synchronization) {
                Private.Thread Thread = null;

                if (AvailableThreads.Count > 0)
                {
                    // The thread stays in AvailableThreads here; its Start calls SetBusy, which
                    // moves it to RunningThreads inside this same lock.
                    Thread = AvailableThreads.Last.Value;
                } else {
                    // A new thread adds itself to AvailableThreads in its constructor, so Start
                    // moves it just like a reused one.
                    Thread = new Private.Thread();
                } 
                Thread.Start(name, priority, worker);
                }
            }
        }
    }
}
