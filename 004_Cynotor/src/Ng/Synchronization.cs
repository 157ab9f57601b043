using Cynotor.Ng.Synchronization1;
using System;
using System.Threading;

namespace Cynotor.Ng
{
    /// <summary>
    /// Class Synchronization.
    /// </summary>
    public class Synchronization
    {
        /// <summary>
        /// Locks this instance.
        /// </summary>
        /// <returns>IDisposable.</returns>
        public static IDisposable Lock()
        {
            // Taking and releasing the lock is left to the returned object, so the result must be
            // disposed.
            return new LockObject();
        }

        /// <summary>
        /// Unlocks this instance.
        /// </summary>
        /// <returns>IDisposable.</returns>
        public static IDisposable Unlock()
        {
            return new UnlockObject();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is locked.
        /// </summary>
        /// <value><c>true</c> if this instance is locked; otherwise, <c>false</c>.</value>
        public static bool IsLocked
        {
            get
            {
                return CSynchronization.Instance.IsLocked;
            }
        }

        /// <summary>
        /// Asyncs the await within lock guard.
        /// </summary>
        /// <returns>IDisposable.</returns>
        public static IDisposable AsyncAwaitWithinLockGuard()
        {
            return new AsyncAwaitWithinLockGuardObject();
        }

        /// <summary>
        /// Asyncs the await within lock.
        /// </summary>
        /// <returns>IDisposable.</returns>
        public static IDisposable AsyncAwaitWithinLock()
        {
            return new AsyncAwaitWithinLockObject();
        }
    }
}
