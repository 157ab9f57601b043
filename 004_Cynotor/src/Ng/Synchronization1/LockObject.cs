/*
 * CSynchronization supplies one process-wide monitor object. LockObject enters it when constructed
 * and exits it on Dispose, keeping a static counter of those entries that UnlockObject reads and
 * zeroes.
 */
using System;
using System.Threading;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Synchronization1
{
    public sealed class CSynchronization
    {
        private static readonly CSynchronization instance = new CSynchronization();

        public static CSynchronization Instance { get { return instance; } }

        public bool IsLocked {
            get {
                // True only when the calling thread holds the monitor.
                return Monitor.IsEntered(this);
            }
        }
    }

    internal class LockObject : IDisposable
    {
        internal static int _RecursionCount;

        internal LockObject() {
            Monitor.Enter(CSynchronization.Instance);
            _RecursionCount++;
        }

        public void Dispose() {
            _RecursionCount--;
            Monitor.Exit(CSynchronization.Instance);
        }
    }
}
