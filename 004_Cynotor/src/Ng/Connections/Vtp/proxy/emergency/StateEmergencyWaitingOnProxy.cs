using Cynotor.Ng.LogTrace;

using Proxy = Cynotor.Ng.Connections.Vtp.proxy.VtpSettings.Proxy;

using static cynotor.ng;

using IpAddress = Cynotor.Ng.Connections.Vtp.Private.IpAddress;

namespace Cynotor.Ng.Connections.Vtp.proxy.emergency
{
  public class StateEmergencyWaitingOnProxy : State
  {
    internal static readonly State Instance = new StateEmergencyWaitingOnProxy();

    private StateEmergencyWaitingOnProxy()
    {
    }

    /// <summary>
    /// The retry timer is stopped after the move to Idle and before login restarts, so a late
    /// firing does not reach the new login.
    /// </summary>
    override public void disconnected(int error, string reason)
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        // Report to client
        Context.reportDisconnectOnBehalfOfClient();

        // Change state to Idle
        setState(StateIdle.Instance);

        // Stop the session retry timer
        Context.stopSessionRetryTimer();

        // Restart logging in process
        Context.start();
      }
    }

    /// <summary>
    /// A shutdown request from the proxy is taken with no action in this state.
    /// </summary>
    override public void shutdownRequestFromProxy()
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
      }
    }

    /// <summary>
    /// Only the proxy search is cancelled here; no timer or proxy connection is touched in this
    /// state.
    /// </summary>
    override public void cancel()
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        Context.CancelGettingEmergencyProxy();

        // Change state to Idle
        setState(StateIdle.Instance);
      }
    }

    override public void EmergencyProxyRetrieved(Proxy proxy)
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Using emergency proxy {0} / {1}", 
          IpAddress.IntToString(proxy.Address), proxy.ServiceName);

        // Change state to connecting
        setState(StateEmergencyConnecting.Instance);

        // The state moves to connecting before the attempt, so events raised during the connect
        // are handled by the connecting state.
        if (!Context.tryConnectToProxy(proxy))
        {
          // Transition to idle wait report state
          setState(StateIdleWaitReportTimer.Instance);

          // Connect failed - Report disconnect to VTC after timer fires
          cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Could not connect to emergency proxy");
          // On a failed connect no connect timer is started; the disconnect is reported only when
          // the idle report timer fires.
          Context.startIdleReportTimer("Could not connect to emergency proxy");
        }
        else
        {
          // Start timer while connecting
          Context.startConnectTimer();
        }
      }
    }

    /// <summary>
    /// Ends in Idle with a connect error when the search finishes without a proxy in use.
    /// </summary>
    override public void EmergencyProxyRetrieveFinished()
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        // Change state to Idle
        setState(StateIdle.Instance);

        // Notify the conn layer of the connection error
        Context.notifyProxyConnectError("Could not connect");
      }
    }
  }
}
