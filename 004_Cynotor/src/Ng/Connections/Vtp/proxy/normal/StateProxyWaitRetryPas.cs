/*
 * Waits in normal mode for the session retry timer. When it fires, a new session is created and
 * the machine returns to StateProxyPasConnecting. If creation fails, the proxy is disconnected and
 * the machine restarts from idle. A disconnect also restarts, and cancel stops the timer and ends
 * in idle.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
    //**********************************************************************************************
    public class StateProxyWaitRetryPas : State
    {
        private StateProxyWaitRetryPas()
        {
        }

        public override void disconnected(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.reportDisconnectDuringPas(reason);
                setState(StateIdle.Instance);
                Context.stopSessionRetryTimer();
                Context.start();
            }
        }

        /// <summary>
        /// Traced only; the retry timer keeps running.
        /// </summary>
        public override void shutdownRequestFromProxy()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
            }
        }

        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.stopSessionRetryTimer();
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }

        public override void sessionRetryTimerFired()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // No retry limit is checked here; in normal mode checkRetryPasSession is consulted
                // only in StateProxyWaitingOnPas.noMoreActiveSessions.
                if (!Context.createPasSession())
                {
                    Context.disconnectFromProxy("Failed to create Pas Session");
                    setState(StateIdle.Instance);
                    Context.start();
                }
                else
                {
                    setState(StateProxyPasConnecting.Instance);
                }
            }
        }

        internal static readonly State Instance = new StateProxyWaitRetryPas();
    }
}
