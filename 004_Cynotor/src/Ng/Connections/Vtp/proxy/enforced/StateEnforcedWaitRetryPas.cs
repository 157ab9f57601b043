/*
 * Waits for the session retry timer in enforced mode. When it fires, checkRetryPasSession decides
 * whether another attempt is allowed. If it is, a new session is created and the machine returns
 * to StateEnforcedPasConnecting. If the limit is reached or creation fails, the machine reports,
 * disconnects and restarts from idle. A proxy disconnect also restarts, and cancel stops the timer
 * and returns to idle.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.enforced
{
    public class StateEnforcedWaitRetryPas : State
    {
        protected StateEnforcedWaitRetryPas()
        {
        }

        public override void disconnected(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                Context.reportDisconnectDuringPas(reason);
                // Idle is set before the retry timer is stopped and start() is called.
                setState(StateIdle.Instance);
                Context.stopSessionRetryTimer();
                Context.start();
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
                Context.stopSessionRetryTimer();
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }

        public override void sessionRetryTimerFired()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // The retry limit is checked before creating a session; in normal mode this check
                // happens earlier, in StateProxyWaitingOnPas.
                if (Context.checkRetryPasSession())
                {                    
                    if (!Context.createPasSession())
                    {
                        Context.reportDisconnectDuringPas("Failed to create Pas session");
                        Context.disconnectFromProxy("Failed to create Pas session");
                        setState(StateIdle.Instance);
                        Context.start();
                    }
                    else
                    {
                        setState(StateEnforcedPasConnecting.Instance);
                    }
                }
                else
                {
                    // When the limit is reached, teardown matches a failed creation except for the
                    // reason text.
                    Context.reportDisconnectDuringPas("Max Pas session retries reached");
                    Context.disconnectFromProxy("Max Pas session retries reached");
                    setState(StateIdle.Instance);
                    Context.start();
                }
            }
        }
        

        internal static readonly State Instance = new StateEnforcedWaitRetryPas();
    }
}
