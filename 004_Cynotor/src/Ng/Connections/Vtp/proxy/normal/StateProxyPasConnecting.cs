/*
 * Waits in normal mode for the session created after probing to connect. On connection, a request
 * is sent under the response timer and the machine moves to StateProxyWaitingOnPas. If no active
 * sessions remain, it waits on the retry timer. A proxy shutdown request disconnects and restarts
 * from idle, and cancel ends in idle with stop completion. Session error, refusal and ended events
 * are only traced.
 */
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
    //**********************************************************************************************
    public class StateProxyPasConnecting : State
    {
        private StateProxyPasConnecting()
        {
        }

        public override void pasConnected()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The transition comes before the send, so an immediate response reaches the
                // waiting state.
                setState(StateProxyWaitingOnPas.Instance);
                Context.startPasResponseTimer();
                Context.sendPasRequest();
            }
        }

        public override void pasConnectError(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {                
            }
        }

        public override void pasConnectRefused()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
            }
        }

        public override void pasSessionEnded()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
            }
        }

        public override void shutdownRequestFromProxy()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The enforced and emergency versions only trace a shutdown request; normal mode
                // acts on it here.
                Context.disconnectFromProxy("Proxy shutting down");
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }

        public override void noMoreActiveSessions()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The timer starts after the state change, so its firing is handled by
                // StateProxyWaitRetryPas.sessionRetryTimerFired.
                setState(StateProxyWaitRetryPas.Instance);
                Context.startSessionRetryTimer();
            }
            
        }

        internal static readonly State Instance = new StateProxyPasConnecting();
    }
}
