/*
 * Handles the result of a normal-mode connection to a proxy while the connect timer runs. A
 * successful connection starts an echo test and moves to StateProxyProbing. Errors, disconnects
 * and timeouts report the failure and restart from idle through start(). Cancel disconnects,
 * returns to idle and signals stop completion.
 */
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
    //**********************************************************************************************
    public class StateProxyConnecting : State
    {
        private StateProxyConnecting()
        {
        }

        public override void connected()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.stopConnectTimer();
                // Probing is set before the echo test begins and the first request goes out, so
                // the responses are handled by StateProxyProbing.echoResponse.
                setState(StateProxyProbing.Instance);
                Context.beginEchoTest();
                Context.sendEchoRequest();
            }
        }

        public override void connectError(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // Connect errors and disconnects are handled the same way here: stop the timer,
                // report, go idle, restart.
                Context.stopConnectTimer();
                Context.reportConnectError(reason);
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        public override void disconnected(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.stopConnectTimer();
                Context.reportConnectError(reason);
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        public override void connectTimerFired()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // On timeout the proxy is disconnected before the error is reported; the timer is
                // not stopped because it has just fired.
                Context.disconnectFromProxy("Connect timeout");    
                Context.reportConnectError("Connect timeout");
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.stopConnectTimer();
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }

        internal static readonly State Instance = new StateProxyConnecting();
    }
}
