using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.emergency
{
  public class StateEmergencyWaitRetryPas : State
  {
    internal static readonly State Instance = new StateEmergencyWaitRetryPas();

    private StateEmergencyWaitRetryPas()
    {
    }

    /// <summary>
    /// Reports with the disconnect reason, unlike the waiting-on-proxy state, which reports on the
    /// client's behalf without one.
    /// </summary>
    override public void disconnected(int error, string reason)
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        // Report to client
        Context.reportDisconnectDuringPas(reason);

        // Change state to Idle
        setState(StateIdle.Instance);

        // Stop the session retry timer
        Context.stopSessionRetryTimer();

        // Restart logging in process
        Context.start();
      }
    }

    override public void shutdownRequestFromProxy()
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
      }
    }

    override public void cancel()
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        // Stop the session retry timer
        Context.stopSessionRetryTimer();

        // Disconnect from the proxy
        Context.disconnectFromProxy("Cancel requested");

        // Change state to Idle
        setState(StateIdle.Instance);

        // Notify the conn layer of the connection error
        Context.notifyProxyConnectError("Cancel requested");

        // Called last, once the retry timer is stopped, the proxy is dropped and the state is
        // Idle.
        Context.stopCompleted();
      }
    }

    override public void sessionRetryTimerFired()
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        // When this check fails, no new session is tried: the proxy is dropped and login starts
        // over from Idle.
        if (Context.checkRetryPasSession())
        {
          // On failure nothing is left waiting on a session, so the proxy is dropped and login
          // starts again instead of retrying here.
          if (!Context.createPasSession())
          {
            // Could not create pas session
            // Disconnect from proxy client
            Context.disconnectFromProxy("Failed to create Pas Session");

            // Change state to idle
            setState(StateIdle.Instance);

            // Log back in
            Context.start();
          }
          else
          {
            // transition into waiting on pas connection state
            setState(StateEmergencyPasConnecting.Instance);
          }
        }
        else
        {
          // Max sessions, disconnect proxy client
          Context.disconnectFromProxy("Max Pas session retries reached");

          // Change state to Idle
          setState(StateIdle.Instance);

          // Log back in
          Context.start();
        }
      }
    }
  }
}
