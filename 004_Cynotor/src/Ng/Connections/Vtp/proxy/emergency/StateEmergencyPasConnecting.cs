/*
 * Waits in emergency mode for the session created in StateEmergencyConnecting to connect. Once it
 * connects, a request is sent under a response timer and the machine moves to
 * StateEmergencyWaitingOnPas. If no active sessions remain, it waits on the session retry timer in
 * StateEmergencyWaitRetryPas. Proxy errors and disconnects go back to asking for another emergency
 * proxy, and cancel returns to idle. Session error, refusal, ended and shutdown events are only
 * traced and leave the state unchanged.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.emergency
{
    public class StateEmergencyPasConnecting : State
    {
        private StateEmergencyPasConnecting()
        {
        }

        //------------------------------------------------------------------------------------------
        public override void connectError(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.reportConnectError(reason);
                // These three steps match the error handling in StateEmergencyConnecting;
                // disconnected below repeats them.
                Context.stopConnectTimer();
                Context.StartGettingEmergencyProxy();
                setState(StateEmergencyWaitingOnProxy.Instance);
            }
        }

        public override void disconnected(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.reportConnectError(reason);
                Context.stopConnectTimer();
                Context.StartGettingEmergencyProxy();
                setState(StateEmergencyWaitingOnProxy.Instance);
            }
        }

        //------------------------------------------------------------------------------------------
        public override void pasConnected()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The state changes before the timer starts and the request goes out, so a
                // response that arrives at once is handled by the waiting state.
                setState(StateEmergencyWaitingOnPas.Instance);
                Context.startPasResponseTimer();
                Context.sendPasRequest();
            }
        }

        /// <summary>
        /// Traced only; with no transition, the machine stays here until another event arrives.
        /// </summary>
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
            }
        }

        //------------------------------------------------------------------------------------------
        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // No timer is stopped here because the connect timer was already stopped when the
                // connection succeeded.
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }

        //------------------------------------------------------------------------------------------
        public override void noMoreActiveSessions()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The next attempt is driven by the session retry timer, whose firing is handled
                // by StateEmergencyWaitRetryPas.
                setState(StateEmergencyWaitRetryPas.Instance);
                Context.startSessionRetryTimer();
            }
        }

        //------------------------------------------------------------------------------------------
        internal static readonly State Instance = new StateEmergencyPasConnecting();
    }
}
