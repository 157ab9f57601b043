/*
 * Finishes the normal-mode session exchange. Once no active sessions remain, the machine becomes
 * operational and announces the proxy connection and the preferred WAN. A proxy shutdown request
 * disconnects and restarts from idle, and cancel ends in idle.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
    //**********************************************************************************************
    public class StateProxyPasDisconnecting : State
    {
        private StateProxyPasDisconnecting()
        {
        }

        /// <summary>
        /// Traced only; the transition waits for noMoreActiveSessions.
        /// </summary>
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
                // Operational is set before the notifications go out.
                setState(StateProxyOperational.Instance);
                Context.notifyProxyConnect();
                Context.notifyPreferredWan();
            }
        }
        
        internal static readonly State Instance = new StateProxyPasDisconnecting();
    }
}
