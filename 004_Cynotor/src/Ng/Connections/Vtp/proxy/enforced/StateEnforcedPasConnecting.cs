/*
 * Waits in enforced mode for the session to connect. On connection, a request goes out under the
 * response timer and the machine moves to StateEnforcedWaitingOnPas. If no active sessions remain,
 * it waits on the retry timer in StateEnforcedWaitRetryPas. Several session and proxy events are
 * only traced. Trace entries here pass this rather than Name.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.enforced
{
    public class StateEnforcedPasConnecting : State
    {
        protected StateEnforcedPasConnecting()
        {
        }

        //------------------------------------------------------------------------------------------
        public override void pasConnected()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // The state is set first, so an immediate response reaches the waiting state.
                setState(StateEnforcedWaitingOnPas.Instance);
                Context.startPasResponseTimer();
                Context.sendPasRequest();
            }
        }

        /// <summary>
        /// Traced only; the state stays unchanged.
        /// </summary>
        public override void pasConnectError(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }

        public override void pasConnectRefused()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }

        public override void pasSessionEnded()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }

        public override void shutdownRequestFromProxy()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }

        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }
        
        public override void noMoreActiveSessions()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // The timer's firing is handled by
                // StateEnforcedWaitRetryPas.sessionRetryTimerFired, which checks the retry limit
                // before trying again.
                setState(StateEnforcedWaitRetryPas.Instance);
                Context.startSessionRetryTimer();
            }
        }

        internal static readonly State Instance = new StateEnforcedPasConnecting();
    }
}
