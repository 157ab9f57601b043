using System;

namespace Cynotor.Ng.Safetickcount
{
    public class SafeTickCount
    {
        /// <summary>
        /// singleton object
        /// </summary>
        private static readonly SafeTickCount instance = new SafeTickCount();

        /// <summary>
        /// public getter for singleton instance
        /// </summary>

        public static SafeTickCount Instance => instance;

        private uint _uiLastTickCount = (uint) Environment.TickCount;

        private ulong _ui64LastRelativeTime = 0;

        /// <summary>
        /// SafeTickCount.TickCount property
        ///
        /// SafeTickCount is only usable with Environment.TickCount in .NET
        ///
        /// The value of Environment.TickCount will rollover after 24.9 days.
        /// This property implements a 64-bit TickCount which won't rollover
        /// for 500 million years.
        ///
        /// </summary>
        /// <returns>current tick count since startup as a 64-bit value</returns>
        public ulong TickCount {
            get {
                // Reading and updating both fields under one lock keeps concurrent callers from
                // adding the same interval twice.
                lock (cynotor.ng.synchronization) {
                    uint Now = (uint) Environment.TickCount; // Get new tickcount
                    // Unsigned subtraction gives the right difference across the 32-bit wrap, e.g.
                    // last 0xFFFFFFF0 and now 0x10 give 0x20.
                    uint ElapsedSinceNow = Now - _uiLastTickCount;
                    // A difference of 2^31 or more is treated as the counter having stepped
                    // backwards, so the total is not advanced.
                    if (ElapsedSinceNow < 0x80000000u) // Has it been just a short time?
                    {
                        _ui64LastRelativeTime += Convert.ToUInt64(Now - _uiLastTickCount);
                    }

                    // Remember as last computed state.
                    _uiLastTickCount = Now;

                    //   Return computed state.
                    return _ui64LastRelativeTime;
                }
            }
        }
    }
}
