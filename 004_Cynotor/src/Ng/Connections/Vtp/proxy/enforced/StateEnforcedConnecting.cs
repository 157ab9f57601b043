/*
 * Handles the result of an enforced-mode connection to the proxy while the connect timer runs. A
 * successful connection leads to session creation and StateEnforcedPasConnecting. A failed session
 * creation or a timeout goes to idle and restarts. Connect errors and disconnects go to idle and
 * notify a connect error without calling start(), so no restart follows from this state.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.enforced
{
    public class StateEnforcedConnecting : State
    {
        /// <summary>
        /// Protected rather than private, so the type can be derived from; Instance holds the
        /// shared object.
        /// </summary>
        protected StateEnforcedConnecting()
        {
        }

        public override void connected()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.stopConnectTimer();
                // A false return from createPasSession ends this connection: the failure is
                // reported, the proxy is disconnected and the machine restarts.
                if (!Context.createPasSession())
                {
                    Context.reportConnectError("Failed to create Pas session");
                    Context.disconnectFromProxy("Failed to create Pas session");
                    setState(StateIdle.Instance);
                    Context.start();
                }
                else
                {
                    setState(StateEnforcedPasConnecting.Instance);
                }
            }
        }

        public override void connectTimerFired()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.reportConnectError("Connect timeout");
                Context.disconnectFromProxy("Connect timeout");    
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        public override void connectError(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The timer is stopped and the error reported before idle is set; the caller is
                // then told of the error instead of a restart being started.
                Context.stopConnectTimer();
                Context.reportConnectError(reason);
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError(reason);
            }
        }

        public override void disconnected(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.stopConnectTimer();
                Context.reportConnectError(reason);
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError(reason);
            }
        }

        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // stopCompleted comes after the connect-error notification and closes the cancel.
                Context.stopConnectTimer();
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }

        internal static readonly State Instance = new StateEnforcedConnecting();
    }
}
