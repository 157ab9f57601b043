/*
 * Running state reached at the end of the session exchange in normal or enforced mode. A
 * disconnect or cancel returns to idle and reports a proxy disconnection without restarting. A
 * shutdown request from the proxy is only forwarded, and the connection stays up.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
    //**********************************************************************************************
    public class StateProxyOperational : State
    {
        private StateProxyOperational()
        {
        }

        public override void disconnected(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                setState(StateIdle.Instance);
                Context.notifyProxyDisconnected(reason);
            }
        }

        public override void shutdownRequestFromProxy()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.notifyShutdownRequested();
            }
        }

        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.disconnectFromProxy("Stop requested");
                setState(StateIdle.Instance);
                Context.notifyProxyDisconnected("Stop requested");
            }
        }

        /// <summary>
        /// Traced only; the end of sessions has no effect once the machine is operational.
        /// </summary>
        public override void noMoreActiveSessions()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
            }
        }

        internal static readonly State Instance = new StateProxyOperational();
    }
}
