/*
 * Relays one LocalAccessMessage through the connection server and reports the decoded reply, or an
 * error, to an IRelayToLocalAccessServer. Start passes the message to the current state object.
 * From Null, that state subscribes to the connection's events, stores the callback, wraps the
 * message in a RELAY ConnectionServerMessage sent through a portal session, and moves to
 * RelayingMessage. The ISession callbacks then drive the state machine: a stopped session with a
 * decodable reply gives Success, a failed session or a bad reply gives Failed, and a disconnect
 * ends the relay. Each instance serves one relay, and the states are shared, stateless singletons
 * that receive the context as a parameter.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Messages;

namespace Cynotor.Vccb.Session.ConnectionServer
{
  public class RelayToLocalAccessServer : Cynotor.Vccb.Portal.ISession
  {
    /// <summary>
    /// The caller's result sink: a relay that ends through the portal session calls exactly one of
    /// Success or Failed, and a disconnect calls neither.
    /// </summary>
    public interface IRelayToLocalAccessServer
    {
      void Success( LocalAccessMessage lam );
      void Failed( String error );
    }
    private IRelayToLocalAccessServer _IRelayToLocalAccessServer;
    /// <summary>
    /// Holds the system reference returned through the out parameter of Portal.Session.Start.
    /// </summary>
    private object _SystemReferenceSession;

    public RelayToLocalAccessServer( Connection connection )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        _Connection = connection;
      }
    }

    /// <summary>
    /// Returns true once the relay has been sent. It can be called only once: a second call finds
    /// the state no longer Null, and the base State throws InvalidOperationException.
    /// </summary>
    public bool Start( LocalAccessMessage lam, IRelayToLocalAccessServer irelaytolocalaccessserver )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        return _State.Start( this, lam, irelaytolocalaccessserver );
      }
    }

    //
    // State machine
    //
    private State _State = StateNull.Instance;
    /// <summary>
    /// Logs both states, then refuses a no-op. Because states are singletons, assigning the
    /// instance already held throws; for example, a move from Ended to Ended fails loudly.
    /// </summary>
    private State state
    {
      get { return _State; }

      set
      {
        global::cynotor.ng.logtrace.TraceFunctionParameter( 0, "Old state", _State );
        global::cynotor.ng.logtrace.TraceFunctionParameter( 0, "New state", value );

        if( !ReferenceEquals( _State, value ) )
        {
          _State = value;
        }
        else
          throw new Exception( "Huh, a statechange without a change..." );
      }
    }

    private Connection _Connection;
    /// <summary>
    /// Forwarded to the state. Only RelayingMessage handles it, because the handlers are attached
    /// in Start and detached on every exit from that state.
    /// </summary>
    private void _Connection_Disconnected( object sender, EventArgs e )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
        _State.Disconnected( this );
    }

    private void _Connection_Message( object sender, MessageEventArgs e )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      { }
    }

    /// <summary>
    /// Attached in StateNull.Start before sending and detached by every exit from RelayingMessage,
    /// so the subscription lasts only while a relay is in flight.
    /// </summary>
    private void AddEventHandlers()
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        _Connection.MessageEvent += new MessageEventHandler( _Connection_Message );
        _Connection.DisconnectedEvent += new EventHandler( _Connection_Disconnected );
      }
    }

    private void RemoveEventHandlers()
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        _Connection.MessageEvent -= new MessageEventHandler( _Connection_Message );
        _Connection.DisconnectedEvent -= new EventHandler( _Connection_Disconnected );
      }
    }
    private void SendToConnectionServer( LocalAccessMessage lam )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        // The message object is a shared instance, so it is cleared first to drop any fields left
        // from an earlier use before the RELAY type and payload are set.
        ConnectionServerMessage.Instance.Clear();
        ConnectionServerMessage.Instance.ieMessageType.Present = true;
        ConnectionServerMessage.Instance.ieMessageType.m_eMessageType = ConnectionServerMessage.MessageType.EMessageType.RELAY;
        ConnectionServerMessage.Instance.iePayload.Present = true;
        // The payload is a copy of the encoded message: the shared encode buffer is overwritten
        // when the portal message is encoded.
        ConnectionServerMessage.Instance.iePayload.Data = lam;
        // Passes this object as the ISession with a null client reference, and stores the returned
        // system reference.
        Cynotor.Vccb.Portal.Session.Start( _Connection, this, null, out _SystemReferenceSession, ConnectionServerMessage.Instance );
      }
    }

    // The reply comes back as the portal session's end, carrying the ConnectionServerMessage.
    void Cynotor.Vccb.Portal.ISession.ISessionFailed( object systemReference, object clientReference, string description )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
        _State.RelayFailed( this, description );
    }

    void Cynotor.Vccb.Portal.ISession.ISessionMessage( object systemReference, object clientReference, CBinaryField data )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      { }
    }

    /// <summary>
    /// A null data field and a failed decode both become RelayFailed with a fixed message, so
    /// RelaySuccess always receives a decoded ConnectionServerMessage.
    /// </summary>
    void Cynotor.Vccb.Portal.ISession.ISessionStopped( object systemReference, object clientReference, CBinaryField data )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        ConnectionServerMessage csm = new ConnectionServerMessage();
        if( data != null && csm.Decode( data ) )
          _State.RelaySuccess( this, csm );
        else
          _State.RelayFailed( this, "Error decoding ConnectionServerMessage" );
      }
    }
    //
    // Valid states
    //
    private abstract class State
    {
      internal virtual bool Start( RelayToLocalAccessServer context, LocalAccessMessage lam, IRelayToLocalAccessServer irelaytolocalaccessserver )
      { throw new InvalidOperationException(); }

      internal virtual void RelaySuccess( RelayToLocalAccessServer context, ConnectionServerMessage csm )
      { throw new InvalidOperationException(); }

      internal virtual void RelayFailed( RelayToLocalAccessServer context, String error )
      { throw new InvalidOperationException(); }

      internal virtual void Disconnected( RelayToLocalAccessServer context )
      { throw new InvalidOperationException(); }
    }

    private class StateNull : State
    {
      internal static StateNull Instance { get { return _instance; } }
      private static StateNull _instance = new StateNull();

      internal override bool Start( RelayToLocalAccessServer context, LocalAccessMessage lam, IRelayToLocalAccessServer irelaytolocalaccessserver )
      {
        using( CLogTrace.FunctionEntry( 0 ) )
        {
          context.AddEventHandlers();

          context._IRelayToLocalAccessServer = irelaytolocalaccessserver;

          context.SendToConnectionServer( lam );

          context.state = StateRelayingMessage.Instance;

          return true;
        }
      }
    }

    private class StateRelayingMessage : State
    {
      internal static StateRelayingMessage Instance { get { return _instance; } }
      private static StateRelayingMessage _instance = new StateRelayingMessage();

      internal override void RelaySuccess( RelayToLocalAccessServer context, ConnectionServerMessage csm )
      {
        LocalAccessMessage lam = new LocalAccessMessage();
        // The reply's payload is decoded as a LocalAccessMessage. A payload that fails to decode
        // is reported through Failed instead of Success, and in both cases the relay ends.
        if( lam.Decode( csm.iePayload.Data.Value, csm.iePayload.Data.BufferLength ) )
          context._IRelayToLocalAccessServer.Success( lam );
        else
          context._IRelayToLocalAccessServer.Failed( "Error decoding LocalAccessMessage" );

        // The caller is notified before the handlers are detached and before the state moves to
        // Ended.
        context.RemoveEventHandlers();

        context.state = StateEnded.Instance;
      }

      internal override void RelayFailed( RelayToLocalAccessServer context, String error )
      {
        context._IRelayToLocalAccessServer.Failed( error );

        context.RemoveEventHandlers();

        context.state = StateEnded.Instance;
      }

      /// <summary>
      /// A dropped connection detaches the handlers and moves straight to Ended.
      /// </summary>
      internal override void Disconnected( RelayToLocalAccessServer context )
      {
        using( CLogTrace.FunctionEntry( 0 ) )
        {
          context.RemoveEventHandlers();

          context.state = StateEnded.Instance;
        }
      }
    }

    /// <summary>
    /// Terminal state: it overrides nothing, so any further Start or relay event throws
    /// InvalidOperationException from the base class.
    /// </summary>
    private class StateEnded : State
    {
      internal static StateEnded Instance { get { return _instance; } }
      private static StateEnded _instance = new StateEnded();
    }
  }
}
