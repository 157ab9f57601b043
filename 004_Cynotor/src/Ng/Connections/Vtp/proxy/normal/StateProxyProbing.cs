/*
 * Measures the connected proxy with a series of echo requests before it is used. Each echo timer
 * tick sends another request. Only the response the context identifies as the last one is
 * evaluated. If the context judges the responses within limit, the proxy is declared usable and a
 * session is created, leading to StateProxyPasConnecting. A failed probe, failed session creation,
 * disconnect or proxy shutdown restarts from idle.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
    //**********************************************************************************************
    public class StateProxyProbing : State
    {
        private StateProxyProbing()
        {
        }

        public override void echoResponse(int packetNr)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // Responses other than the last are ignored here; counting and timing are kept by
                // the context.
                if (Context.isLastEchoResponse(packetNr))
                {
                    if (Context.isEchoResponseWithinLimit())
                    {
                        // The proxy is declared usable before the session is created, so a later
                        // creation failure still follows that notification.
                        Context.notifyProxyUsable();
                        if (!Context.createPasSession())
                        {
                            Context.reportDisconnectDuringProbe("Failed to create PAS session");
                            Context.disconnectFromProxy("Failed to create PAS session");
                            setState(StateIdle.Instance);
                            Context.start();
                        }                            
                        else
                        {
                            setState(StateProxyPasConnecting.Instance);
                        }
                    }
                    else
                    {
                        // A probe outside the limit disconnects and restarts without a report
                        // call.
                        Context.disconnectFromProxy("Proxy probe failed");
                        setState(StateIdle.Instance);
                        Context.start();
                    }
                }
            }
        }

        public override void echoTimerFired()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // Each tick sends one more request; the state does not change.
                Context.sendEchoRequest();
            }
        }

        public override void disconnected(int error, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.reportDisconnectDuringProbe(reason);
                // The echo timer is stopped so no further requests are sent after probing ends.
                Context.stopEchoTimer();
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        public override void shutdownRequestFromProxy()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.stopEchoTimer();
                Context.reportDisconnectDuringProbe("Proxy is shutting down");
                Context.disconnectFromProxy("Proxy is shutting down");                
                setState(StateIdle.Instance);
                Context.start();
            }
        }

        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                Context.stopEchoTimer();
                // Among these states, only this cancel reports a disconnect on behalf of the
                // client before tearing down.
                Context.reportDisconnectOnBehalfOfClient();
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }

        internal static readonly State Instance = new StateProxyProbing();
    }
}
