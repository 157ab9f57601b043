/*
 * Holding state after a start that failed or was time-limited: it waits for the idle report timer,
 * then returns to idle and reports the error.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    public class StateIdleWaitReportTimer : State
    {
        internal static readonly State Instance = new StateIdleWaitReportTimer();

        private StateIdleWaitReportTimer()  
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }

        public override void idleReportTimerFired(string reason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // Idle is set first, so the machine accepts start again by the time the error is
                // reported.
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError(reason);
            }

        }

        public override void cancel()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }

    }
}
