/*
 * Waits in enforced mode for the answer to the request sent when the session connected, guarded by
 * the response timer. A response is saved and the session disconnected, moving to
 * StateEnforcedPasDisconnecting; a timeout disconnects the session the same way without saving
 * anything. A reject tears down the proxy connection and restarts from idle. If no active sessions
 * remain, the machine enters the retry wait.
 */
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.enforced
{
    public class StateEnforcedWaitingOnPas : State
    {
        protected StateEnforcedWaitingOnPas()
        {
        }

        public override void pasResponse(PasClientMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // The state changes first, so events that follow disconnectPasSession are handled
                // by the disconnecting state.
                setState(StateEnforcedPasDisconnecting.Instance);
                Context.stopPasResponseTimer();
                Context.savePasResponse(message);
                Context.disconnectPasSession();
            }
        }

        public override void pasReject(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // The reject reason is traced before teardown; here the proxy is disconnected
                // before the reject is reported.
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Reason: {0}", reason);
                Context.stopPasResponseTimer();
                Context.disconnectFromProxy(reason);
                Context.reportDisconnectDuringPas(reason);
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        public override void pasSessionEnded()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // Only the response timer stops; the state stays as it is.
                Context.stopPasResponseTimer();
            }
        }

        public override void pasResponseTimerFired()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // A timeout takes the same route as a response, minus the save, so the final step
                // still waits for noMoreActiveSessions in the disconnecting state.
                setState(StateEnforcedPasDisconnecting.Instance);
                Context.disconnectPasSession();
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
                Context.stopPasResponseTimer();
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
                // This event is for a client that uses retried PAS connect until there is
                // an active session. Since there are no more active sessions its time to start
                // the retry wait period

                setState(StateEnforcedWaitRetryPas.Instance);
                Context.startSessionRetryTimer();
            }
        }

        internal static readonly State Instance = new StateEnforcedWaitingOnPas();
    }
}
