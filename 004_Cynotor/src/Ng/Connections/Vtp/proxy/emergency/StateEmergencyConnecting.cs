/*
 * Handles the outcome of an emergency-mode connection attempt to a proxy while the connect timer
 * runs. If the connection succeeds, a session is created and the machine moves to
 * StateEmergencyPasConnecting. If session creation fails or the timer fires, the machine drops to
 * StateIdle and restarts through Context.start(). A connect error or disconnect instead asks the
 * context for another emergency proxy and waits in StateEmergencyWaitingOnProxy. Cancel tears the
 * connection down and reports stop completion.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.emergency
{
    //**********************************************************************************************
    public class StateEmergencyConnecting : State
    {
        /// <summary>
        /// Private so that the shared Instance is the only object; every handler works through the
        /// shared Context and keeps no fields of its own.
        /// </summary>
        private StateEmergencyConnecting()
        {
        }

        public override void connected()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The connect timer is stopped before anything else, so it does not stay running
                // once the connection has been answered.
                Context.stopConnectTimer();
                if (!Context.createPasSession())
                {
                    Context.reportConnectError("Failed to create pas session");
                    Context.disconnectFromProxy("Failed to create pas session");
                    setState(StateIdle.Instance);
                    Context.start();
                }
                else
                {
                    // Emergency mode reports itself operational and usable as soon as the session
                    // object exists, before that session has connected.
                    Context.reportEmergencyOperational();
                    Context.notifyProxyUsable();
                    setState(StateEmergencyPasConnecting.Instance);
                }
            }
        }

        //------------------------------------------------------------------------------------------
        public override void connectError(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.reportConnectError(reason);
                Context.stopConnectTimer();
                // Unlike the timeout path, an error does not restart from idle: another emergency
                // proxy is requested and the waiting state takes over.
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

        public override void connectTimerFired()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The connect timer is not stopped here because it has just fired.
                Context.reportConnectError("Connect timeout");
                Context.disconnectFromProxy("Connect timeout");    
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        //------------------------------------------------------------------------------------------
        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.stopConnectTimer();
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                // The error notification and stopCompleted are issued only after idle is the
                // current state.
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }

        //------------------------------------------------------------------------------------------
        internal static readonly State Instance = new StateEmergencyConnecting();
    }
}
