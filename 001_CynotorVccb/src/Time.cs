using System;
using Cynotor.Ng.LogTrace;
#nullable enable

namespace Cynotor.Vccb
{
    /// <summary>
    /// Process-wide clock source; all static accessors go through the single instance and need Init
    /// to have been called first.
    /// </summary>
    public class Time
    {
        private Int64 _RelativeTime = 0;
        private ITime? _iTime = null;
        public DateTime _StartTime = new DateTime(1970, 1, 1);
        
        public Time()
        {
            _RelativeTime = 0;
        }

        /*--------------------------------------------------
         * Main
         * */

        static private Time _instance = new Time();

        public static Time Instance
        {
            get { return _instance; }
        }

        /*------------------------------------------------------------------------------------------
         * This one is called by the application to insert it's functionality for it
         * to communicate with Vccb.
         * 
         * The application using Vccb is responsible for implementing the interface and
         * initating Vccb, which we do not have control over.
         * */


        public void Init(ITime iTime)
        {
            // Must run before any static accessor; until then _iTime is null and every accessor
            // throws NullReferenceException.
            _iTime = iTime;
        }

        /// <summary>
        /// Accumulates the deltas reported since the previous call, so each call advances the
        /// running total; e.g. deltas of 20 and 30 ms give 20 then 50.
        /// </summary>
        public static Int64 GetRelativeTime()
        {
            Time me = Time._instance;
            // Calculate Time
            me._RelativeTime += me._iTime!.GetMilliSecondsSinceLastCall();
            return me._RelativeTime;
        }

        public static Int64 GetElapsedTime()
        {
            Time me = Time._instance;

            // Reads straight from the injected clock and does not touch the accumulated relative
            // time.
            return me._iTime!.GetElapsedMilliSecondsSinceStart();
        }

        public static bool IsRunning()
        {
            Time me = Time._instance;
            return me._iTime!.IsRunning();
        }
    }
}
