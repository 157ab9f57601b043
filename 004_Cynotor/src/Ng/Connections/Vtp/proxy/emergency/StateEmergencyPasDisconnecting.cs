/*
 * Final step in emergency mode while the session is being torn down. When no active sessions
 * remain, the proxy connection is dropped and the machine restarts from idle. Session-ended and
 * proxy shutdown events are only traced, and cancel stops everything.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.emergency
{
    public class StateEmergencyPasDisconnecting : State
    {
        private StateEmergencyPasDisconnecting()
        {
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
                // The normal and enforced paths move to StateProxyOperational at this point;
                // emergency mode instead disconnects and restarts through start().
                Context.disconnectFromProxy("No more active sessions");
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        //------------------------------------------------------------------------------------------
        internal static readonly State Instance = new StateEmergencyPasDisconnecting();
    }
}
