/*
 * Sends one SMS for a signed-in account over a Connection and tracks the outcome through three
 * states: Null, SendingSmsRequest and Ended. Each Start overload sets the resend flag, and one
 * overload also sets the callback interface, before asking the current state to begin. From Null,
 * handlers are attached to the account and the connection, the request is sent tagged with this
 * object's hash code, and the SMS is stored unless it is a resend. A matching RESULT message, a
 * disconnect or a sign-out then moves to Ended, records SmsResult, updates storage where
 * applicable, and notifies the ISms interface if one is set. Every state change raises
 * StateChanged.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Messages;

namespace Cynotor.Vccb.Session.Messaging
{
  public class Sms
  {
    //
    // External data and operations
    //
    public String Number { get; private set; }

    public enum StateEnum
    {
      Null,
      SendingSmsRequest,
      Ended
    };
    public StateEnum CurrentState { get; private set; }

    public event EventHandler StateChanged;

    public enum SmsResultEnum
    {
      NoError,
      Unknown,
      SystemError,
      ConnectionFail,
      OperatorFail,
      UnsupportedOperator,
      ExtractResultError,
      DatabaseError,
      NoRoute,
      MissingMandatoryParameter,
      SystemInMaintenance,
      InvalidTimezone,
      MaxScheduleTimeExceeded,
      CarrierNotSupported,
      OperatorDeliveryReportFail,
      ServerError,
      BalanceTooLow,
      ServiceNotAllowdForThisLabel,
    };
    public SmsResultEnum SmsResult { get; private set; }

    public Object ClientReference { get { return _ClientReference; } }
    /// <summary>
    /// _Sent is filled only when a Start gets as far as sending. Reading Sent before then throws
    /// InvalidOperationException from the empty nullable.
    /// </summary>
    public DateTime Sent { get { return _Sent.Value; } }
    public string Text { get { return _Text; } }

    /// <summary>
    /// Resend selects the storage path. When false, the SMS is stored when it is sent. When true,
    /// nothing is stored at start, and a success updates the record identified by SmsId.
    /// </summary>
    public bool Resend { get; set; }

    public UInt32 SmsId { get; set; }

    public Sms(Connection connection, CAccount account)
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        _Connection = connection;
        _Account = account;
      }
    }

    /// <summary>
    /// The Start overloads discard the bool returned by the state. A caller learns of a refused
    /// start only because CurrentState stays Null and, for an account without SMS, because
    /// SmsResult is set.
    /// </summary>
    public void Start( String BNr, String Text )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        Resend = false;
        _State.Start( this, BNr, Text, null );
      }
    }

    public void Start( Object clientReference, String BNr, String Text, ISms itf )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        Resend = false;
        _Interface = itf;
        _State.Start( this, BNr, Text, clientReference );
      }
    }

    /// <summary>
    /// SmsId is overwritten only for a resend. For a new SMS it keeps any earlier value, and that
    /// value is also the id used when a failure is written to storage.
    /// </summary>
    public void Start(String BNr, String Text, bool isResend, UInt32 uiSmsId)
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        if(isResend)
        {
          SmsId = uiSmsId;
        }
        Resend = isResend;
        _State.Start(this, BNr, Text, null);
      }
    }

    public void Start(String BNr, String Text, bool isResend, UInt32 uiSmsId, Object ClientReference)
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        if(isResend)
        {
          SmsId = uiSmsId;
        }
        Resend = isResend;
        _State.Start(this, BNr, Text, ClientReference);
      }
    }

    /// <summary>
    /// Cancel only drops the interface. Handlers stay attached and the state machine still runs to
    /// Ended, updating SmsResult and storage; it just notifies no one.
    /// </summary>
    public void Cancel()
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        // Remove callbacks so we wont get any further error messages
        _Interface = null;
      }
    }

    //
    // Internal data and operations
    //

    //
    // State machine
    //
    private Sms.State _State = StateNull.Instance;
    /// <summary>
    /// CurrentState is updated before StateChanged is raised, so handlers that read it see the new
    /// state. Assigning the instance already held throws.
    /// </summary>
    private Sms.State state
    {
      get { return _State; }

      set
      {
        using( CLogTrace.FunctionEntry( 0 ) )
        {
          global::cynotor.ng.logtrace.TraceFunctionParameter( 0, "Old state", _State );
          global::cynotor.ng.logtrace.TraceFunctionParameter( 0, "New state", value );

          if( !ReferenceEquals( _State, value ) )
          {
            _State = value;
            CurrentState = Convert( value );
            if( StateChanged != null )
              StateChanged( this, new EventArgs() );
          }
          else
            throw new Exception( "Huh, a statechange without a change..." );
        }
      }
    }

    /// <summary>
    /// The last account state seen by _Account_StateChanged. It changes only while this object is
    /// subscribed, and the subscription starts in StateNull.Start.
    /// </summary>
    private CAccount.StateChangedEventArgs.StateEnum AccountState;

    private void _Account_StateChanged(object sender, CAccount.StateChangedEventArgs e)
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        AccountState = e.NewState;

        //
        // If account get set to StateNull then abort whatever we're doing
        //
        if( e.NewState == CAccount.StateChangedEventArgs.StateEnum.Null )
          _State.SignedOut( this );
      }
    }

    private Connection _Connection;
    private void _Connection_Disconnected(object sender, EventArgs e)
    {
      using( CLogTrace.FunctionEntry( 0 ) )
        _State.Disconnected( this );
    }

    /// <summary>
    /// Result messages are matched to this SMS by the Guid field, which SendSmsRequestMessage fills
    /// with GetHashCode as text; for example, 12345 becomes "12345". A RESULT with a different Guid
    /// is ignored, one with no Guid is accepted, and one without a result field does nothing.
    /// </summary>
    private void _Connection_Message(object sender, MessageEventArgs e)
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        if( e.SmsMessage != null )
        {
          if( e.SmsMessage.ieMessageType.Present )
          {
            if( e.SmsMessage.ieMessageType.m_eMessageType.Value == SmsMessage.MessageType.EMessageType.RESULT )
            {
              if( e.SmsMessage.ieGuid.Present )
              {
                if( e.SmsMessage.ieGuid.m_sGuid.Value != GetHashCode().ToString() )
                {
                  return;
                }
              }

              if( e.SmsMessage.ieResult.Present )
              {
                if( e.SmsMessage.ieResult.m_eResult.Value == SmsMessage.Result.ESmsResult.SUCCESS )
                {
                  _State.SmsSent( this );
                }
                else
                {
                  _State.SmsFailed( this, Convert( e.SmsMessage.ieResult.m_eResult.Value ),
                    (string)e.SmsMessage.ieResult.m_sOptionalError );
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Five wire codes collapse into SystemError, and any code not listed maps to Unknown. The
    /// caller handles SUCCESS before this method is reached.
    /// </summary>
    private static SmsResultEnum Convert( SmsMessage.Result.ESmsResult result )
    {
      switch( result )
      {
        case SmsMessage.Result.ESmsResult.INTERNAL_ERROR:
        case SmsMessage.Result.ESmsResult.CONTENT_ERROR:
        case SmsMessage.Result.ESmsResult.SUBSCRIPTION_ERROR:
        case SmsMessage.Result.ESmsResult.SYSTEM_DISABLED:
        case SmsMessage.Result.ESmsResult.RESULT_ERROR:
          return SmsResultEnum.SystemError;
        case SmsMessage.Result.ESmsResult.BALANCE_TOO_LOW:
          return SmsResultEnum.BalanceTooLow;
        case SmsMessage.Result.ESmsResult.CONNECTION_FAIL:
          return SmsResultEnum.ConnectionFail;
        case SmsMessage.Result.ESmsResult.OPERATOR_FAIL:
          return SmsResultEnum.OperatorFail;
        case SmsMessage.Result.ESmsResult.UNSUPPORTED_OPERATOR:
          return SmsResultEnum.UnsupportedOperator;
        case SmsMessage.Result.ESmsResult.NO_ROUTE:
          return SmsResultEnum.NoRoute;
        case SmsMessage.Result.ESmsResult.OPERATOR_DELIVERY_REPORT_NOT_RECEIVED:
          return SmsResultEnum.OperatorDeliveryReportFail;
        case SmsMessage.Result.ESmsResult.SYSTEM_IN_MAINTENANCE:
          return SmsResultEnum.SystemInMaintenance;
        case SmsMessage.Result.ESmsResult.PREMIUM_SMS_SCHEDULE_TIME_SLOT_ERROR:
          return SmsResultEnum.InvalidTimezone;
        case SmsMessage.Result.ESmsResult.PREMIUM_SMS_SCHEDULE_TIME_SLOT_TOO_LONG:
          return SmsResultEnum.MaxScheduleTimeExceeded;
        case SmsMessage.Result.ESmsResult.PREMIUM_SMS_CARRIER_NOT_SUPPORTED:
          return SmsResultEnum.CarrierNotSupported;
        case SmsMessage.Result.ESmsResult.SMS_SERVICE_TYPE_IS_NOT_ALLOWED_FOR_THIS_LABEL:
          return SmsResultEnum.ServiceNotAllowdForThisLabel;
        default:
          return SmsResultEnum.Unknown;
      }
    }

    private void AddEventHandlers()
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        _Account.StateChanged += new CAccount.StateChangedEventHandler( _Account_StateChanged );
        _Connection.MessageEvent += new MessageEventHandler( _Connection_Message );
        _Connection.DisconnectedEvent += new EventHandler( _Connection_Disconnected );
      }
    }

    private void RemoveEventHandlers()
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        _Account.StateChanged -= new CAccount.StateChangedEventHandler( _Account_StateChanged );
        _Connection.MessageEvent -= new MessageEventHandler( _Connection_Message );
        _Connection.DisconnectedEvent -= new EventHandler( _Connection_Disconnected );
      }
    }

    /// <summary>
    /// Maps a singleton state object to the public enum; any other object throws. A new State
    /// subclass must therefore be added here, or the state setter will fail on it.
    /// </summary>
    private static StateEnum Convert( State state )
    {
      if( ReferenceEquals( state, StateNull.Instance ) )
        return StateEnum.Null;
      else if( ReferenceEquals( state, StateSendingSmsRequest.Instance ) )
        return StateEnum.SendingSmsRequest;
      else if( ReferenceEquals( state, StateEnded.Instance ) )
        return StateEnum.Ended;
      else
        throw new Exception( String.Format( "No conversion from state {0} to StateEnum", state ) );
    }

    /// <summary>
    /// Uses the shared SmsMessage instance, cleared first. The A number is included only when the
    /// account's CallerId is non-empty. The character count is text.Length in UTF-16 code units, so
    /// "Hello" gives 5.
    /// </summary>
    private void SendSmsRequestMessage( string bnr, string text )
    {
      using( CLogTrace.FunctionEntry( 0 ) )
      {
        SmsMessage.Instance.Clear();

        SmsMessage.Instance.ieMessageType.Present = true;
        SmsMessage.Instance.ieMessageType.m_eMessageType.Value = SmsMessage.MessageType.EMessageType.REQUEST;
        if( _Account.CallerId.Length > 0 )
        {
          SmsMessage.Instance.ieANr.Present = true;
          SmsMessage.Instance.ieANr.m_sNumber = _Account.CallerId;
        }
        SmsMessage.Instance.ieBNr.Present = true;
        SmsMessage.Instance.ieBNr.m_sNumber = bnr;
        SmsMessage.Instance.ieText.Present = true;
        SmsMessage.Instance.ieText.m_sText = text;
        SmsMessage.Instance.ieCharacterCount.Present = true;
        SmsMessage.Instance.ieCharacterCount.m_uiCharacterCount = (UInt32)text.Length;
        SmsMessage.Instance.ieGuid.Present = true;
        SmsMessage.Instance.ieGuid.m_sGuid = GetHashCode().ToString();

        _Connection.Send( SmsMessage.Instance );
      }
    }
    //
    // Valid states
    //
    private abstract class State
    {
      /// <summary>
      /// Every event throws InvalidOperationException by default, and each state overrides only the
      /// events it accepts.
      /// </summary>
      internal virtual bool Start( Sms context, String bnr, String text, Object clientreference )
      {
        throw new InvalidOperationException();
      }

      internal virtual void SmsSent( Sms context )
      {
        throw new InvalidOperationException();
      }

      internal virtual void SmsFailed( Sms context, SmsResultEnum result, String additionalinfo )
      {
        throw new InvalidOperationException();
      }

      internal virtual void Disconnected( Sms context )
      {
        throw new InvalidOperationException();
      }

      internal virtual void SignedOut(Sms context)
      {
        throw new InvalidOperationException();
      }
    }

    private class StateNull : Sms.State
    {
      internal static StateNull Instance { get { return _instance; } }
      private static StateNull _instance = new StateNull();

      internal override bool Start( Sms context, String bnr, String text, Object clientreference )
      {
        using( CLogTrace.FunctionEntry( 0 ) )
        {
          // Handlers are attached once, before the account check. On a false return they stay
          // attached while the state stays Null.
          context.RemoveEventHandlers();
          // Removing first means that a repeated Start from Null, after an earlier false return,
          // does not subscribe each handler twice.
          context.AddEventHandlers();

          // Two refusals return false and leave the state at Null. If the account is not signed
          // in, SmsResult is unchanged; if the account lacks the SMS feature, SmsResult becomes
          // ServiceNotAllowdForThisLabel.
          if( context.AccountState == CAccount.StateChangedEventArgs.StateEnum.SignedIn )
          {
            if( context._Account.SupportedFeatures.SMS )
            {
              context.Number = bnr;
              context._Sent = DateTime.Now;
              context._Text = text;

              context.SendSmsRequestMessage( bnr, text );

              // The client reference is set only after the request is sent, and before the state
              // change raises StateChanged.
              context._ClientReference = clientreference;

              context.state = StateSendingSmsRequest.Instance;

              if( !context.Resend )
              {
                // A new SMS is stored once the state is SendingSmsRequest; a resend skips this
                // step.
                vccb._iStorage.Store(context);
              }

              return true;
            }
            else
            {
              context.SmsResult = SmsResultEnum.ServiceNotAllowdForThisLabel;
            }
          }

          return false;
        }
      }

      /// <summary>
      /// Handlers can stay attached while the state is still Null after a refused Start, so
      /// disconnect and sign-out are accepted here and ignored.
      /// </summary>
      internal override void Disconnected( Sms context )
      {
      }

      internal override void SignedOut( Sms context )
      {
      }
    }

    private class StateSendingSmsRequest : Sms.State
    {
      internal static StateSendingSmsRequest Instance { get { return _instance; } }
      private static StateSendingSmsRequest _instance = new StateSendingSmsRequest();

      internal override void SmsSent( Sms context )
      {
        using( CLogTrace.FunctionEntry( 0 ) )
        {
          context.SmsResult = SmsResultEnum.NoError;

          context.RemoveEventHandlers();

          context.state = StateEnded.Instance;

          // On success, storage is updated only for a resend, with the int value of NoError, which
          // is 0. A first send was already stored at start.
          if( context.Resend )
          {
            vccb._iStorage.Update(context.SmsId, (int)SmsResultEnum.NoError);
          }

          if( context._Interface != null )
            context._Interface.Success( context.ClientReference, SmsResultEnum.NoError );
        }
      }

      internal override void SmsFailed( Sms context, SmsResultEnum result, String additionalinfo )
      {
        using( CLogTrace.FunctionEntry( 0 ) )
        {
          // A failure always updates storage by SmsId, resend or not, with the enum's int value.
          // For example, OPERATOR_FAIL maps to OperatorFail and is stored as 4.
          vccb._iStorage.Update(context.SmsId, System.Convert.ToInt32(result));

          context.SmsResult = result;

          context.RemoveEventHandlers();

          context.state = StateEnded.Instance;

          if( context._Interface != null )
            context._Interface.Failed( context.ClientReference, additionalinfo, result );
        }
      }

      internal override void Disconnected( Sms context )
      {
        using( CLogTrace.FunctionEntry( 0 ) )
        {
          // A disconnect records ConnectionFail but does not write to storage.
          context.SmsResult = SmsResultEnum.ConnectionFail;

          context.RemoveEventHandlers();

          context.state = StateEnded.Instance;

          if( context._Interface != null )
            context._Interface.Failed( context.ClientReference, "Connection was broken", SmsResultEnum.ConnectionFail );
        }
      }

      internal override void SignedOut(Sms context)
      {
        using( CLogTrace.FunctionEntry( 0 ) )
        {
          // A sign-out ends the SMS and reports SystemError to the interface, while SmsResult
          // keeps its earlier value.
          context.RemoveEventHandlers();

          context.state = StateEnded.Instance;

          if( context._Interface != null )
            context._Interface.Failed( context.ClientReference, "User signed out", SmsResultEnum.SystemError );
        }
      }
    }

    /// <summary>
    /// Terminal state with no overrides: handlers are detached before it is entered, and a further
    /// Start throws InvalidOperationException.
    /// </summary>
    private class StateEnded : Sms.State
    {
      internal static StateEnded Instance { get { return _instance; } }
      private static StateEnded _instance = new StateEnded();
    }
    //
    // Internal data and operations
    //
    private ISms _Interface;
    private CAccount _Account;
    private Object _ClientReference;
    private DateTime? _Sent;
    private String _Text;
  }
}
