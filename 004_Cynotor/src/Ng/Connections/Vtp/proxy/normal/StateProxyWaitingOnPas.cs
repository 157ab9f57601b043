/*
 * Waits in normal mode for the answer to the request sent when the session connected. A response
 * is saved and the session disconnected, moving to StateProxyPasDisconnecting. A reject or proxy
 * shutdown disconnects and restarts from idle. When no active sessions remain,
 * checkRetryPasSession decides between another attempt via StateProxyWaitRetryPas and giving up to
 * StateProxyOperational, which still announces the proxy connection.
 */
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
    //**********************************************************************************************
    public class StateProxyWaitingOnPas : State
    {
        private StateProxyWaitingOnPas()
        {
        }

        public override void pasResponse(PasClientMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // Disconnecting is set first so that events following disconnectPasSession are
                // handled there.
                setState(StateProxyPasDisconnecting.Instance);
                Context.stopPasResponseTimer();
                Context.savePasResponse(message);
                Context.disconnectPasSession();
            }
        }

        public override void pasReject(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Reason: {0}", reason);
                Context.stopPasResponseTimer();
                // The reject is reported before the proxy is disconnected.
                Context.reportDisconnectDuringPas(reason);
                Context.disconnectFromProxy(reason);
                
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        public override void pasSessionEnded()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // Only the response timer stops; the state is unchanged.
                Context.stopPasResponseTimer();
            }
        }

        public override void pasResponseTimerFired()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // A timeout only disconnects the session and stays in this state, so a following
                // noMoreActiveSessions is handled by the retry logic below.
                Context.disconnectPasSession();
            }
        }

        public override void shutdownRequestFromProxy()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.stopPasResponseTimer();
                Context.disconnectFromProxy("Proxy is shutting down");
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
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
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // If checkRetryPasSession returns true, the retry timer runs and
                // StateProxyWaitRetryPas creates a new session when it fires. Once it returns
                // false, the machine becomes operational without savePasResponse having been
                // called on this path.
                if (Context.checkRetryPasSession())
                {
                    // if max retry is not reached retry one more time                
                    setState(StateProxyWaitRetryPas.Instance);
                    Context.startSessionRetryTimer();
                }
                else
                {
                    // if max retry is reached return to operational state

                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Maximum number of PAS connect attempts retried");

                    // Same sequence as StateProxyPasDisconnecting.noMoreActiveSessions:
                    // operational first, then the connect and preferred-WAN notifications.
                    Context.setState(StateProxyOperational.Instance);
                    Context.notifyProxyConnect();
                    Context.notifyPreferredWan();
                }                
            }
        }

        internal static readonly State Instance = new StateProxyWaitingOnPas();
    }
}
