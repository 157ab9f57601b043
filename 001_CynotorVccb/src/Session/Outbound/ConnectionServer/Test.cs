/*
 * Opens a portal session on vccb.connection whose first ConnectionServerMessage holds just the
 * Test message type, and passes no client reference. Start reports the result of Session.Start.
 * Each message or stop payload is decoded into a new message object and written to the trace only.
 * Null or undecodable payloads and session failures produce no further action.
 */
using Messages;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Vccb;
using Cynotor.Vccb.Portal;

namespace Cynotor.Vccb.Session.Outbound.ConnectionServer
{
  public class Test : ISession
  {
    /// <summary>
    /// Receives the session handle from Session.Start; this class never uses it afterwards.
    /// </summary>
    private object _SystemReferenceSession;

    public static bool Start()
    {
      using (CLogTrace.FunctionEntry())
      {
        Test test = new Test();
        // A freshly built message with only the type element present forms the opening request.
        Messages.ConnectionServerMessage connectionServerMessage = new Messages.ConnectionServerMessage();
        connectionServerMessage.ieMessageType.Present = true;
        connectionServerMessage.ieMessageType.m_eMessageType.Value = Messages.ConnectionServerMessage.MessageType.EMessageType.Test;
        return Cynotor.Vccb.Portal.Session.Start(vccb.connection, (ISession) test, (object) null, out test._SystemReferenceSession, connectionServerMessage);
      }
    }

    void ISession.ISessionFailed(object systemReference, object clientReference, string description)
    {
      using (CLogTrace.FunctionEntry())
      {
      }
    }

    void ISession.ISessionMessage(object systemReference, object clientReference, CBinaryField data)
    {
      using (CLogTrace.FunctionEntry())
      {
        // A null payload returns at once without decoding.
        if (data == null)
          return;
        // A new object per call keeps this decode separate from any other message.
        Messages.ConnectionServerMessage connectionServerMessage = new Messages.ConnectionServerMessage();
        if (!connectionServerMessage.Decode(data))
          return;
        CLogTrace.TraceMultiLineFunctionParameter("ConnectionServerMessage", (object) connectionServerMessage);
      }
    }

    void ISession.ISessionStopped(object systemReference, object clientReference, CBinaryField data)
    {
      using (CLogTrace.FunctionEntry())
      {
        // The stop payload is only decoded and traced; the end of the session triggers nothing
        // else.
        if (data == null)
          return;
        Messages.ConnectionServerMessage connectionServerMessage = new Messages.ConnectionServerMessage();
        if (!connectionServerMessage.Decode(data))
          return;
        CLogTrace.TraceMultiLineFunctionParameter("ConnectionServerMessage", (object) connectionServerMessage);
      }
    }
  }
}
