/*
 * Finishes the enforced session exchange. Once no active sessions remain, the machine switches to
 * the normal-mode StateProxyOperational and announces the proxy connection and the preferred WAN.
 * Session-ended and shutdown events are only traced, and cancel disconnects and returns to idle.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.enforced
{
    public class StateEnforcedPasDisconnecting : State
    {
        protected StateEnforcedPasDisconnecting()
        {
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

        //------------------------------------------------------------------------------------------
        public override void noMoreActiveSessions()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // Context.setState reaches into the normal namespace, so enforced mode ends in the
                // same operational state as normal mode; that state is set before the
                // notifications go out.
                Context.setState(normal.StateProxyOperational.Instance);
                Context.notifyProxyConnect();
                Context.notifyPreferredWan();
            }
        }

        internal static readonly State Instance = new StateEnforcedPasDisconnecting();
    }
}
