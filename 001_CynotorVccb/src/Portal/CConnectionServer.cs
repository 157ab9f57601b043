/*
 * Links a portal session on vccb.connection for a ConnectionServerMessage exchange to an
 * IConnectionServer receiver that gets its outcome. Start builds the wrapper and opens the session
 * through Session.Start with the wrapper as the ISession sink. Only if that succeeds does Start
 * store the receiver and return the wrapper as systemReference. Incoming messages are decoded into
 * the shared ConnectionServerMessage.Instance and passed on. The stop message becomes ISuccess or
 * IFailed according to its result element. Each ISuccess or IFailed call is followed by clearing
 * both the receiver and the session handle.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

namespace Cynotor.Vccb.Portal
{
  internal class CConnectionServer : ISession
  {
    /// <summary>
    /// Session handle filled by Session.Start; Cancel passes it back to Session.Cancel, and it is
    /// set to null once the session ends.
    /// </summary>
    private object _Session;
    /// <summary>
    /// Receives the session outcome; it is assigned only after Session.Start has succeeded.
    /// </summary>
    private IConnectionServer _Interface;

    public static bool Start(
      IConnectionServer interFace,
      object clientReference,
      out object systemReference,
      Messages.ConnectionServerMessage message)
    {
      using (CLogTrace.FunctionEntry())
      {
        CLogTrace.TraceMultiLineFunctionParameter("ConnectionServerMessage", (object) message);
        // The out value is set first so that a false return always leaves systemReference null.
        systemReference = (object) null;
        CConnectionServer connectionServer = new CConnectionServer();
        if (!Session.Start(vccb.connection, (ISession) connectionServer, clientReference, out connectionServer._Session, message))
          return false;
        // The receiver and systemReference are set only on success, so the caller never gets a
        // wrapper for a session that did not start.
        connectionServer._Interface = interFace;
        systemReference = (object) connectionServer;
        return true;
      }
    }

    public static void Cancel(object systemReference)
    {
      using (CLogTrace.FunctionEntry())
      {
        // The caller must pass the systemReference returned by a successful Start; the value is
        // cast back to the wrapper here.
        CConnectionServer connectionServer = systemReference as CConnectionServer;
        Session.Cancel(connectionServer._Session);
        // Only the session handle is cleared; the receiver is left set.
        connectionServer._Session = (object) null;
      }
    }

    void ISession.ISessionFailed(object systemReference, object clientReference, string description)
    {
      using (CLogTrace.FunctionEntry())
      {
        this._Interface.IFailed((object) this, clientReference, description);
        this._Interface = (IConnectionServer) null;
        this._Session = (object) null;
      }
    }

    void ISession.ISessionMessage(object systemReference, object clientReference, CBinaryField data)
    {
      using (CLogTrace.FunctionEntry())
      {
        // Decoding fills the shared static Instance, so the object handed to IMessage is reused
        // and overwritten by the next decode.
        if (Messages.ConnectionServerMessage.Instance.Decode(data))
        {
          CLogTrace.TraceMultiLineFunctionParameter("ConnectionServerMessage", (object) Messages.ConnectionServerMessage.Instance);
          this._Interface.IMessage((object) this, clientReference, Messages.ConnectionServerMessage.Instance);
        }
        else
        {
          // Data that cannot be decoded ends the session, which is cancelled before the failure is
          // reported.
          Session.Cancel(this._Session);
          this._Interface.IFailed((object) this, clientReference, "Undecodable ConnectionServerMessage received");
          this._Interface = (IConnectionServer) null;
          this._Session = (object) null;
        }
      }
    }

    void ISession.ISessionStopped(object systemReference, object clientReference, CBinaryField data)
    {
      using (CLogTrace.FunctionEntry())
      {
        if (Messages.ConnectionServerMessage.Instance.Decode(data))
        {
          CLogTrace.TraceMultiLineFunctionParameter("ConnectionServerMessage", (object) Messages.ConnectionServerMessage.Instance);
          // The result element decides the outcome: a success flag of true gives ISuccess with the
          // decoded message, false gives IFailed with the message's own description, and an absent
          // element gives IFailed with a fixed text.
          if (Messages.ConnectionServerMessage.Instance.ieResult.Present)
          {
            if ((bool) Messages.ConnectionServerMessage.Instance.ieResult.m_bSuccess)
            {
              this._Interface.ISuccess((object) this, clientReference, Messages.ConnectionServerMessage.Instance);
              this._Interface = (IConnectionServer) null;
              this._Session = (object) null;
            }
            else
            {
              this._Interface.IFailed((object) this, clientReference, (string) Messages.ConnectionServerMessage.Instance.ieResult.m_sDescription);
              this._Interface = (IConnectionServer) null;
              this._Session = (object) null;
            }
          }
          else
          {
            this._Interface.IFailed((object) this, clientReference, "Missing IE Result in ConnectionServerMessage");
            this._Interface = (IConnectionServer) null;
            this._Session = (object) null;
          }
        }
        else
        {
          // A stop message that cannot be decoded is reported as a failure, but no Session.Cancel
          // call is made here.
          this._Interface.IFailed((object) this, clientReference, "Undecodable ConnectionServerMessage received");
          this._Interface = (IConnectionServer) null;
          this._Session = (object) null;
        }
      }
    }
  }
}
