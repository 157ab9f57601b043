/*
 * Resting state of the proxy state machine, where start picks a proxy and moves to the state that
 * fits the outcome. An enforced address goes straight to StateEnforcedConnecting. Otherwise
 * ProxySelection.getProxy decides between connecting to a normal proxy, waiting out the slowdown
 * in StateIdleWaitReportTimer, and fetching an emergency proxy. A connect attempt that cannot
 * start also ends in StateIdleWaitReportTimer, whose timer later reports the error.
 */
using static cynotor.ng;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Vtp.proxy.normal;
using Cynotor.Ng.Connections.Vtp.proxy.enforced;
using Cynotor.Ng.Connections.Vtp.proxy.emergency;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    public class StateIdle : State
    {
        /// <summary>
        /// One shared instance; the private constructor keeps it the only one.
        /// </summary>
        internal static readonly State Instance = new StateIdle();

        private StateIdle()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }

        /// <param name="vtpProxy">enforced proxyAddress. If specified, try this one first.</param>
        public override void start(string vtpProxy)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                VtpSettings.Proxy proxy = null;

                if (vtpProxy != null)
                {
                    logtrace.FwTrace(Activity.Vtp, "Manual proxy selection");
                    // Only a given vtpProxy makes proxy non-null here, so the branch below handles
                    // normal selection and the else branch the enforced address.
                    proxy = new VtpSettings.Proxy { Address = IpAddress.StringToInt(vtpProxy), Emergency = false, ServiceName = "manual selected proxy"};
                }


                if (proxy == null)
                {
                    proxy = Context.ProxySelection.getProxy();

                    if (proxy == null)
                    {
                        // Null with TimeLimited means the current group is spent and its slowdown
                        // is running; null without it means no normal proxy is left (empty list or
                        // end of list), so an emergency proxy is sought.
                        if (Context.ProxySelection.TimeLimited)
                        {
                            setState(StateIdleWaitReportTimer.Instance);
                            logtrace.FwTrace(Activity.Vtp, "All proxies used. Time limit active.");
                            Context.startIdleReportTimer("All proxies used. Time limit active.");
                        }
                        else
                        {
                            Context.StartGettingEmergencyProxy();
                            setState(StateEmergencyWaitingOnProxy.Instance);
                        }
                    }
                    else
                    {
                        // Do not notify proxySelection if found normal proxy

                        setState(StateProxyConnecting.Instance);
                        // The connecting state is set before the attempt; if the attempt cannot
                        // even start, it is replaced by the wait state and the idle report timer
                        // carries the error.
                        if (!Context.tryConnectToProxy(proxy))
                        {
                            setState(StateIdleWaitReportTimer.Instance);
                            logtrace.FwTrace(Activity.Vtp, "Could not connect to proxy");
                            Context.startIdleReportTimer("Could not connect to proxy");
                        }
                        else
                        {
                            // A started attempt is bounded by the connect timer, whose event goes
                            // to the connecting state.
                            Context.startConnectTimer();
                        }
                    }
                }
                else
                {
                    logtrace.FwTrace(Activity.Vtp, "Found enforced proxy: {0} ({1})", proxy.Address, proxy.ServiceName);
                    setState(StateEnforcedConnecting.Instance);
                    if (!Context.tryConnectToProxy(proxy))
                    {
                        setState(StateIdleWaitReportTimer.Instance);
                        logtrace.FwTrace(Activity.Vtp, "Could not connect to enforced proxy");
                        Context.startIdleReportTimer("Could not connect to enforced proxy");
                    }
                    else
                    {
                        Context.startConnectTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Overrides the throwing default, so cancelling while idle does nothing.
        /// </summary>
        public override void cancel()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }
    }
}
