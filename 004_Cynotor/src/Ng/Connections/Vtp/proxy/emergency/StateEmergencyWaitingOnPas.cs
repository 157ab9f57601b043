using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.messages;

using static cynotor.ng;

namespace Cynotor.Ng.Connections.Vtp.proxy.emergency
{
  /// <summary>
  /// Waits for the access server's answer to the session request; the answer, a reject, a timeout
  /// or the end of the session decides the next state.
  /// </summary>
  public class StateEmergencyWaitingOnPas : State
  {
    internal static readonly State Instance = new StateEmergencyWaitingOnPas();

    private StateEmergencyWaitingOnPas()
    {
    }

    /// <summary>
    /// The answer is saved before the session is closed, and the disconnecting state takes over
    /// after that.
    /// </summary>
    override public void pasResponse(PasClientMessage message)
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        // Stop the pas response timer - a response was received
        Context.stopPasResponseTimer();

        // Save the response information received from Pas
        Context.savePasResponse(message);

        // Disconnect the Pas session
        Context.disconnectPasSession();

        // Change the state to PasConnectState.Disconnecting
        setState(StateEmergencyPasDisconnecting.Instance);
      }
    }

    /// <summary>
    /// A reject ends the fallback: the timer is stopped, the client is told, the proxy is dropped,
    /// and the connection layer hears last, once the state is Idle.
    /// </summary>
    override public void pasReject(string reason)
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Reason: {0}", reason);

        // Stop the pas response timer - a response was received
        Context.stopPasResponseTimer();

        // Report the disconnect to the client
        Context.reportDisconnectDuringPas(reason);

        // disconnect the proxy client
        Context.disconnectFromProxy(reason);

        // Change the state to Idle
        setState(StateIdle.Instance);

        // Notify the conn layer the proxy has disconnected
        Context.notifyProxyDisconnected(reason);
      }
    }

    /// <summary>
    /// The session end only stops the timer here; the state changes when noMoreActiveSessions
    /// arrives.
    /// </summary>
    override public void pasSessionEnded()
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        // Stop the pas response timer
        Context.stopPasResponseTimer();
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
        // Stop the pas response timer
        Context.stopPasResponseTimer();

        // Stop connection to proxy
        Context.disconnectFromProxy("Cancel requested");

        // Move to idle state
        setState(StateIdle.Instance);

        // Notify the conn layer of the connection error
        Context.notifyProxyConnectError("Cancel requested");

        // Runs only after the timer is stopped, the proxy is dropped and the state is Idle, so the
        // stop is reported once the teardown has been done.
        Context.stopCompleted();
      }
    }

    /// <summary>
    /// A timeout only closes the session; the retry starts from noMoreActiveSessions.
    /// </summary>
    override public void pasResponseTimerFired()
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Pas request timed out");

        // Disconnect the Pas session
        Context.disconnectPasSession();
      }
    }

    /// <summary>
    /// The state is set before the retry timer starts, so the firing is handled by the retry state.
    /// </summary>
    override public void noMoreActiveSessions()
    {

      using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
      {
        // transition to waiting to retry pas session state
        setState(StateEmergencyWaitRetryPas.Instance);

        // Start timer to wait to retry pas session
        Context.startSessionRetryTimer();
      }
    }
  }
}
