/*
 * Tracks one phone-to-phone call between an A side and a B side as a state machine. Start sends a
 * connect request over the Connection and subscribes to account and connection events. Incoming
 * Phone2Phone messages then move the call through A-side dialing, ringing and connect, then B-side
 * dialing, ringing and connect, and finally to Ended. Each step goes to the current State
 * singleton, which accepts its next transition plus local end, remote end or disconnect; most
 * other calls fall through to the base class and throw NotImplementedException. Every change
 * passes through the private state setter, which raises StateChanged and, on Ended, computes the
 * duration and stores the call.
 */
using System;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb.Session.Call
{
	public class Callback
	{

		#region CallReferences

		/// <summary>
		/// Gets a fresh value from CallReferenceGenerator on every Start call, before the state
		/// decides whether the start succeeds. It is sent as the call id in the connect and release
		/// requests.
		/// </summary>
		public uint CallReference;

		#endregion

		#region Member-Variables
		/// <summary>
		/// Last state reported by the account's StateChanged event; StateNull.Start requires
		/// SignedIn here before placing a call. It is updated only while the account handler is
		/// subscribed.
		/// </summary>
		private CAccount.StateChangedEventArgs.StateEnum AccountState;
		/// <summary>
		/// Current State singleton, starting at StateNull; it changes only through the state
		/// property, so every change is traced and announced.
		/// </summary>
		private State _State = StateNull.Instance;
		private Connection _Connection;
		private CAccount _Account;
		private object _ClientReference;
		#endregion

		#region Public methods

		/// <summary>
		/// Only stores the connection and account; no events are subscribed until Start, so a
		/// Callback that is never started receives nothing.
		/// </summary>
		public Callback( Connection connection, CAccount account )
		{
			using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
			{
				_Connection = connection;
				_Account = account;
			}
		}

		public string ANr { get; set; }
		public string BNr { get; set; }

		public enum EndCauseEnum
		{
			Unknown,
			NormalLocal,
			NormalRemote,
			Busy,
			NoAnswer,
			ConnectionLost,
			SystemFailure,
			NotFound,
			BalanceTooLow,
			InvalidNumber,
			ServiceNotAllowedForThisLabel
		}

		/// <summary>
		/// Set by the state that ends the call, or to ServiceNotAllowedForThisLabel when a
		/// signed-in account lacks the Phone2Phone feature; otherwise it keeps its default,
		/// Unknown.
		/// </summary>
		public EndCauseEnum EndCause { get; private set; }

		public enum StateEnum
		{
			Null,
			SessionStarted,
			ASideDialing,
			ASideRinging,
			ASideConnected,
			BSideDialing,
			BSideRinging,
			BSideConnected,
			Ended
		}

		/// <summary>
		/// Enum mirror of _State, kept in step by the state setter through Convert(State).
		/// </summary>
		public StateEnum CurrentState { get; private set; }


		public event EventHandler<CallbackStateChangedEventArgs> StateChanged;

		/// <summary>
		/// Backing delegate for ChargeInfo, raised from _Connection_Message once all four charge
		/// values are parsed.
		/// </summary>
		private event EventHandler<CallbackChargeInfoEventArgs> _ChargeInfo;

		public event EventHandler<CallbackChargeInfoEventArgs> ChargeInfo
		{
			// A handler added after the charges are known is invoked at once with them, so late
			// subscribers still get the figures; only the new handler is called, not the earlier
			// ones.
			add
			{
				_ChargeInfo += value;
				if ( _ASideSetupCharge.HasValue && _ASideTariff.HasValue && _BSideSetupCharge.HasValue && _BSideTariff.HasValue )
				{
					value( this, new CallbackChargeInfoEventArgs( this, _Account.CurrencySymbol, _ASideSetupCharge.Value, _ASideTariff.Value, _BSideSetupCharge.Value, _BSideTariff.Value ) );
				}
			}
			remove
			{
				_ChargeInfo -= value;
			}
		}

		/// <summary>
		/// Takes a new call reference, then lets the current state start the call and keep
		/// ClientReference. Returns false when the account is not signed in or lacks Phone2Phone;
		/// on an already started call the base Start throws NotImplementedException.
		/// </summary>
		public bool Start( string ANr, string BNr, object ClientReference )
		{
			using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
			{
				CallReference = CallReferenceGenerator.Instance.GetCallReference();
				return _State.Start( this, ANr, BNr, ClientReference );
			}
		}

		/// <summary>
		/// Same as the overload above but leaves ClientReference null.
		/// </summary>
		public bool Start( string ANr, string BNr )
		{
			using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
			{
				CallReference = CallReferenceGenerator.Instance.GetCallReference();
				return _State.Start( this, ANr, BNr );
			}
		}

		/// <summary>
		/// Before a start this throws from the base class and after the end it does nothing. In any
		/// other state it sends a release request, unsubscribes and moves to Ended with
		/// NormalLocal.
		/// </summary>
		public void End()
		{
			using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
			{
				_State.LocalEnd( this );
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// UTC time at which the B side connected; it stays null until then, which is what
		/// ConnectDuration and CallSummary test for.
		/// </summary>
		public System.DateTime? ConnectStart { get; private set; }

		/// <summary>
		/// Reused buffer, cleared on each read of ConnectDuration.
		/// </summary>
		private readonly System.Text.StringBuilder _sbDuration = new System.Text.StringBuilder();

		/// <summary>
		/// Time since the B side connected, as mm:ss under one hour and hh:mm:ss from then on. For
		/// example, 75 seconds gives "01:15" and 3725 seconds gives "01:02:05"; before the B side
		/// connects it returns "00:00".
		/// </summary>
		public string ConnectDuration
		{
			get
			{
				_sbDuration.Clear();
				if ( ConnectStart.HasValue )
				{
					// _ts is set here and again by CallSummary when the call ends. It stays zero
					// if the B side never connected.
					_ts = DateTime.UtcNow - ConnectStart.Value;
					if ( _ts.TotalHours < 1 )
					{
						_sbDuration.Append( _ts.ToString( @"mm\:ss" ) );
					}
					else
					{
						_sbDuration.Append( _ts.ToString( @"hh\:mm\:ss" ) );
					}
				}
				else
				{
					_sbDuration.Append( "00:00" );
				}
				return _sbDuration.ToString();
			}
		}

		private TimeSpan _ts;
		private DateTime? _CallStart;
		private long _TotalCharge;

		/// <summary>
		/// Called by the state setter on reaching Ended. System.Convert.ToUInt32 rounds the elapsed
		/// seconds to a whole number, e.g. 90.6 seconds becomes 91. The System prefix is needed
		/// because Callback declares its own Convert methods.
		/// </summary>
		void CallSummary()
		{
			if ( ConnectStart.HasValue )
			{
				_ts = DateTime.UtcNow - ConnectStart.Value;
			}
			_TotalDuration = System.Convert.ToUInt32( _ts.TotalSeconds );
		}

		/// <summary>
		/// Local time recorded by a successful Start; reading it before then throws
		/// InvalidOperationException, since the nullable has no value.
		/// </summary>
		public DateTime CallStart
		{
			get { return _CallStart.Value; }
		}

		private uint _TotalDuration;

		public uint TotalDuration
		{
			get { return _TotalDuration; }
		}

		public long TotalCharge
		{
			get { return _TotalCharge; }
		}

		public object ClientReference
		{
			get
			{
				return _ClientReference;
			}
		}

		/// <summary>
		/// The four charge values are set together from one connect confirmation, so either all are
		/// null or all have values.
		/// </summary>
		private decimal? _ASideSetupCharge;

		public decimal? ASideSetupCharge
		{
			get { return _ASideSetupCharge; }
		}

		private decimal? _ASideTariff;

		public decimal? ASideTariff
		{
			get { return _ASideTariff; }
		}

		private decimal? _BSideSetupCharge;

		public decimal? BSideSetupCharge
		{
			get { return _BSideSetupCharge; }
		}

		private decimal? _BSideTariff;

		public decimal? BSideTariff
		{
			get { return _BSideTariff; }
		}

		#endregion

		#region Private & internal methods only used by state implementations

		/// <summary>
		/// The setter is the single place where a state change takes effect. It traces the old and
		/// new state, updates CurrentState, raises StateChanged with the old and new enum values,
		/// and on Ended runs CallSummary and stores the call. Setting the same state again throws,
		/// so each transition must name a different state.
		/// </summary>
		private State state
		{
			get
			{
				return _State;
			}
			set
			{
				cynotor.ng.logtrace.TraceFunctionParameter( CLogTrace.ZERO, "Old state   ", _State );
				cynotor.ng.logtrace.TraceFunctionParameter( CLogTrace.ZERO, "New state   ", value );
				cynotor.ng.logtrace.TraceFunctionParameter( CLogTrace.ZERO, "StateChanged", StateChanged == null ? "null" : "valid" );
				if ( _State != value )
				{
					_State = value;
					var oldstate = CurrentState;
					CurrentState = Convert( value );
					if ( StateChanged != null )
					{
						StateChanged( this, new CallbackStateChangedEventArgs( this, oldstate, CurrentState ) );
					}
					// This runs after the StateChanged handlers return, so TotalDuration is filled
					// in only after they have run.
					if ( value == StateEnded.Instance )
					{
						CallSummary();
						vccb._iStorage.Store( this );
					}
				}
				else
				{
					throw new Exception( "Huh, a statechange without a change..." );
				}
			}
		}

		#endregion

		#region Protected handlers for various events

		/// <summary>
		/// Stores every reported account state for the SignedIn check in Start. A change to Null
		/// ends the call through the current state's Disconnected, which records ConnectionLost, or
		/// does nothing in StateNull.
		/// </summary>
		private void _Account_StateChanged( object sender, CAccount.StateChangedEventArgs e )
		{
			AccountState = e.NewState;
			if ( e.NewState == CAccount.StateChangedEventArgs.StateEnum.Null )
			{
				_State.Disconnected( this );
			}
		}

		/// <summary>
		/// A lost connection is handled like an account sign-out: the current state ends the call
		/// with ConnectionLost.
		/// </summary>
		private void _Connection_Disconnected( object sender, EventArgs e )
		{
			using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
			{
				_State.Disconnected( this );
			}
		}

		/// <summary>
		/// Maps each Phone2Phone message type to one state transition; messages without a message
		/// type, and types not listed, are ignored. A message that arrives in a state that does not
		/// expect it reaches the base State method and throws NotImplementedException.
		/// </summary>
		private void _Connection_Message( object sender, MessageEventArgs e )
		{
			using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
			{
				if ( e.Phone2PhoneMessage != null && e.Phone2PhoneMessage.ieMessageType.Present )
				{
					switch ( e.Phone2PhoneMessage.ieMessageType.m_eMessageType.Value )
					{
						case Messages.Phone2PhoneMessage.MessageType.EMessageType.MESSAGE_TYPE_CONNECT_CFM:
							// Charges are taken only when both the A and B charge info are
							// present. Each raw integer is divided by 1,000,000, e.g. 2500000
							// becomes 2.5. The state still moves to ASideDialing when they are
							// missing.
							if ( e.Phone2PhoneMessage.ieChargeInfoA.Present && e.Phone2PhoneMessage.ieChargeInfoB.Present )
							{
								_ASideSetupCharge = (decimal) e.Phone2PhoneMessage.ieChargeInfoA.m_ui64SetupCharge / 1000000;
								_ASideTariff = (decimal) e.Phone2PhoneMessage.ieChargeInfoA.m_ui64Tariff / 1000000;
								_BSideSetupCharge = (decimal) e.Phone2PhoneMessage.ieChargeInfoB.m_ui64SetupCharge / 1000000;
								_BSideTariff = (decimal) e.Phone2PhoneMessage.ieChargeInfoB.m_ui64Tariff / 1000000;
								if ( _ChargeInfo != null )
								{
									_ChargeInfo( this, new CallbackChargeInfoEventArgs( this, _Account.CurrencySymbol, _ASideSetupCharge.Value, _ASideTariff.Value, _BSideSetupCharge.Value, _BSideTariff.Value ) );
								}
							}
							// The connect confirmation is what moves SessionStarted to
							// ASideDialing.
							state.ASideDialing( this );
							break;
						case Messages.Phone2PhoneMessage.MessageType.EMessageType.MESSAGE_TYPE_LOCAL_PARTY_RINGING_NTF:
							state.ASideRinging( this );
							break;
						case Messages.Phone2PhoneMessage.MessageType.EMessageType.MESSAGE_TYPE_LOCAL_PARTY_CONNECT_NTF:
							state.ASideConnected( this );
							break;
						// A remote-party connect notification starts B-side dialing; the later
						// connect indication marks the B side as connected.
						case Messages.Phone2PhoneMessage.MessageType.EMessageType.MESSAGE_TYPE_REMOTE_PARTY_CONNECT_NTF:
							state.BSideDialing( this );
							break;
						case Messages.Phone2PhoneMessage.MessageType.EMessageType.MESSAGE_TYPE_REMOTE_PARTY_RINGING_NTF:
							state.BSideRinging( this );
							break;
						case Messages.Phone2PhoneMessage.MessageType.EMessageType.MESSAGE_TYPE_REMOTE_PARTY_CONNECT_IND:
                            state.BSideConnected(this);
							break;
						// A non-normal cause is translated by Convert. A normal end with an end
						// location becomes NormalLocal when the location is the local PBX and
						// NormalRemote otherwise. A normal end without a location goes through
						// Convert and also yields NormalRemote.
						case Messages.Phone2PhoneMessage.MessageType.EMessageType.MESSAGE_TYPE_CALL_RELEASE_IND:
                            if ((e.Phone2PhoneMessage.ieEndCause.m_eEndCause.Value != Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_NORMAL_END))
                            {
                                state.RemoteEnd(this, Convert(e.Phone2PhoneMessage.ieEndCause.m_eEndCause.Value));
                            }
                            else if ((e.Phone2PhoneMessage.ieEndCause.m_eEndCause.Value == Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_NORMAL_END) & (e.Phone2PhoneMessage.ieEndLocation.Present))
                            {
                                switch (e.Phone2PhoneMessage.ieEndLocation.m_eEndLocation.Value)
                                {
                                    case Messages.Phone2PhoneMessage.CEndLocation.EEndLocation.END_LOCATION_LOCAL_PBX:
                                        state.RemoteEnd(this, EndCauseEnum.NormalLocal);
                                        break;
                                    default:
                                        state.RemoteEnd(this, EndCauseEnum.NormalRemote);
                                        break;
                                }
                            }
                            else
                                state.RemoteEnd(this, Convert(e.Phone2PhoneMessage.ieEndCause.m_eEndCause.Value));
                            break;
					}
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Subscribed by StateNull.Start and removed by RemoveEventHandlers on a failed start or on
		/// each transition to Ended, so the three handlers are attached only while a call is live.
		/// </summary>
		private void AddEventHandlers()
		{
			using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
			{
				_Account.StateChanged += _Account_StateChanged;
				_Connection.MessageEvent += _Connection_Message;
				_Connection.DisconnectedEvent += _Connection_Disconnected;
			}
		}

		/// <summary>
		/// Called before the state becomes Ended, so no message or disconnect reaches StateEnded,
		/// whose base methods would throw.
		/// </summary>
		private void RemoveEventHandlers()
		{
			using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
			{
				_Account.StateChanged -= _Account_StateChanged;
				_Connection.MessageEvent -= _Connection_Message;
				_Connection.DisconnectedEvent -= _Connection_Disconnected;
			}
		}

		#endregion

		#region Conversion Functions

		/// <summary>
		/// Compares by reference against the state singletons; a State subclass not listed here
		/// makes the state setter throw.
		/// </summary>
		private static StateEnum Convert( State state )
		{
			if ( state == StateNull.Instance )
			{
				return StateEnum.Null;
			}
			if ( state == StateSessionStarted.Instance )
			{
				return StateEnum.SessionStarted;
			}
			if ( state == StateASideDialing.Instance )
			{
				return StateEnum.ASideDialing;
			}
			if ( state == StateASideRinging.Instance )
			{
				return StateEnum.ASideRinging;
			}
			if ( state == StateASideConnected.Instance )
			{
				return StateEnum.ASideConnected;
			}
			if ( state == StateBSideDialing.Instance )
			{
				return StateEnum.BSideDialing;
			}
			if ( state == StateBSideRinging.Instance )
			{
				return StateEnum.BSideRinging;
			}
			if ( state == StateBSideConnected.Instance )
			{
				return StateEnum.BSideConnected;
			}
			if ( state == StateEnded.Instance )
			{
				return StateEnum.Ended;
			}
			throw new Exception( string.Format( "No conversion from state {0} to StateEnum", state ) );
		}

		/// <summary>
		/// Translates the signalling end cause into EndCauseEnum; causes not listed become Unknown.
		/// </summary>
		private static EndCauseEnum Convert( Messages.Phone2PhoneMessage.EndCause.EEndCause endcause )
		{
			switch ( endcause )
			{
				case Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_USER_BUSY:
					return EndCauseEnum.Busy;
				case Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_NO_USER_RESPONDING:
					return EndCauseEnum.NoAnswer;
				case Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_NORMAL_END:
					return EndCauseEnum.NormalRemote;
				case Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_SYSTEM_FAILURE:
					return EndCauseEnum.SystemFailure;
				case Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_DESTINATION_OUT_OF_ORDER:
					return EndCauseEnum.NotFound;
				case Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_INSUFFICIENT_CREDIT:
					return EndCauseEnum.BalanceTooLow;
				case Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_BILLING_SYSTEM_FAILURE:
					return EndCauseEnum.InvalidNumber;
				case Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_NO_P2P_SERVICE_PROFILE:
					return EndCauseEnum.ServiceNotAllowedForThisLabel;
				default:
					return EndCauseEnum.Unknown;
			}
		}

		/// <summary>
		/// Does the same for the additional signalling message's causes: three are mapped and all
		/// others become Unknown.
		/// </summary>
		private static EndCauseEnum Convert( Messages.AdditionalCynotorVoipSignalingMessage.EndCause.EEndCause endcause )
		{
			switch ( endcause )
			{
				case Messages.AdditionalCynotorVoipSignalingMessage.EndCause.EEndCause.END_CAUSE_DESTINATION_OUT_OF_ORDER:
					return EndCauseEnum.NotFound;
				case Messages.AdditionalCynotorVoipSignalingMessage.EndCause.EEndCause.END_CAUSE_INSUFFICIENT_CREDIT:
					return EndCauseEnum.BalanceTooLow;
				case Messages.AdditionalCynotorVoipSignalingMessage.EndCause.EEndCause.END_CAUSE_BILLING_SYSTEM_FAILURE:
					return EndCauseEnum.InvalidNumber;
				default:
					return EndCauseEnum.Unknown;
			}
		}

		#endregion

		#region Sending of messages for Session sets

		/// <summary>
		/// Fills the shared Phone2PhoneMessage instance as a connect request and sends it. Clear
		/// comes first so that fields from the previous use of the shared instance are not sent
		/// again.
		/// </summary>
		private void SendSessionStartMessage( uint CallReference, string ANr, string BNr )
		{
			using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
			{
				Messages.Phone2PhoneMessage.Instance.Clear();

				Messages.Phone2PhoneMessage.Instance.ieMessageType.Present = true;
				Messages.Phone2PhoneMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.Phone2PhoneMessage.MessageType.EMessageType.MESSAGE_TYPE_CONNECT_REQ;
				Messages.Phone2PhoneMessage.Instance.ieCallId.Present = true;
				Messages.Phone2PhoneMessage.Instance.ieCallId.m_uiId = CallReference;
				Messages.Phone2PhoneMessage.Instance.ieANr.Present = true;
				Messages.Phone2PhoneMessage.Instance.ieANr.m_sNumber = ANr;
				Messages.Phone2PhoneMessage.Instance.ieBNr.Present = true;
				Messages.Phone2PhoneMessage.Instance.ieBNr.m_sNumber = BNr;
				Messages.Phone2PhoneMessage.Instance.ieCallerID.Present = true;
				Messages.Phone2PhoneMessage.Instance.ieCallerID.m_sCallerID = vccb.account.CallerId;
				// The presentation-restricted element is included exactly when the account has no
				// caller ID.
				Messages.Phone2PhoneMessage.Instance.ieCallerIDPresentationRestricted.Present = string.IsNullOrEmpty( vccb.account.CallerId );
				// The service processor comes from the Connection type, not from this call's
				// connection, and is sent only when it is not blank.
				if ( !string.IsNullOrWhiteSpace( Connection.ServiceProcessor ) )
				{
					Messages.Phone2PhoneMessage.Instance.ieServiceProcessor.Present = true;
					Messages.Phone2PhoneMessage.Instance.ieServiceProcessor.m_sServiceProcessor = Connection.ServiceProcessor;
				}

				_Connection.Send( Messages.Phone2PhoneMessage.Instance );
			}
		}

		/// <summary>
		/// Builds a release request on the shared message instance for the given call id, with a
		/// normal end cause and a local-user end location.
		/// </summary>
		private void SendSessionStopMessage( uint CallReference )
		{
			using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
			{
				Messages.Phone2PhoneMessage.Instance.Clear();

				Messages.Phone2PhoneMessage.Instance.ieMessageType.Present = true;
				Messages.Phone2PhoneMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.Phone2PhoneMessage.MessageType.EMessageType.MESSAGE_TYPE_CALL_RELEASE_REQ;
				Messages.Phone2PhoneMessage.Instance.ieCallId.Present = true;
				Messages.Phone2PhoneMessage.Instance.ieCallId.m_uiId = CallReference;
				Messages.Phone2PhoneMessage.Instance.ieEndCause.Present = true;
				Messages.Phone2PhoneMessage.Instance.ieEndCause.m_eEndCause = Messages.Phone2PhoneMessage.EndCause.EEndCause.END_CAUSE_NORMAL_END;
				Messages.Phone2PhoneMessage.Instance.ieEndLocation.Present = true;
				Messages.Phone2PhoneMessage.Instance.ieEndLocation.m_eEndLocation = Messages.Phone2PhoneMessage.CEndLocation.EEndLocation.END_LOCATION_LOCAL_USER;

				_Connection.Send( Messages.Phone2PhoneMessage.Instance );
			}
		}

		#endregion

		#region State implementation

		/// <summary>
		/// Base of the per-call states. Every transition method throws NotImplementedException
		/// unless a subclass overrides it, so each state lists exactly the events it accepts.
		/// </summary>
		private abstract class State
		{
			#region Context interface implementations

			internal virtual bool Start( Callback context, string ANr, string BNr, object ClientReference )
			{
				throw new NotImplementedException();
			}

			internal virtual bool Start( Callback context, string ANr, string BNr )
			{
				throw new NotImplementedException();
			}

			internal virtual void LocalEnd( Callback context )
			{
				throw new NotImplementedException();
			}

			internal virtual void ASideDialing( Callback context )
			{
				throw new NotImplementedException();
			}

			internal virtual void ASideRinging( Callback context )
			{
				throw new NotImplementedException();
			}

			internal virtual void ASideConnected( Callback context )
			{
				throw new NotImplementedException();
			}

			internal virtual void BSideDialing( Callback context )
			{
				throw new NotImplementedException();
			}

			internal virtual void BSideRinging( Callback context )
			{
				throw new NotImplementedException();
			}

			internal virtual void BSideConnected( Callback context )
			{
				throw new NotImplementedException();
			}

			internal virtual void CallSummary( Callback context, uint TotalDuration, long TotalCharge )
			{
				throw new NotImplementedException();
			}

			internal virtual void RemoteEnd( Callback context, EndCauseEnum endcause )
			{
				throw new NotImplementedException();
			}

			internal virtual void Disconnected( Callback context )
			{
				throw new NotImplementedException();
			}

			#endregion
		}

		#endregion

		#region StateNull

		/// <summary>
		/// Each state is a single static instance shared by all Callback objects; it holds no
		/// fields and acts only on the context passed in.
		/// </summary>
		private class StateNull : State
		{
			private static StateNull _instance = new StateNull();

			internal static StateNull Instance
			{
				get { return _instance; }
			}

			/// <summary>
			/// Subscribes to events first, then starts the call only if the account is signed in
			/// and supports Phone2Phone. On success it sends the connect request, moves to
			/// SessionStarted and records CallStart. Otherwise it unsubscribes again and returns
			/// false.
			/// </summary>
			internal override bool Start( Callback context, string ANr, string BNr )
			{
				using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
				{
					context.AddEventHandlers();
					if ( context.AccountState == CAccount.StateChangedEventArgs.StateEnum.SignedIn )
					{
						if ( context._Account.SupportedFeatures.Phone2Phone )
						{
							context.ANr = ANr;
							context.BNr = BNr;
							context.SendSessionStartMessage( context.CallReference, ANr, BNr );
							context.state = StateSessionStarted.Instance;
							context._CallStart = DateTime.Now;
							return true;
						}
						// Reached only when the account is signed in but lacks the feature; an
						// account that is not signed in leaves EndCause unchanged.
						context.EndCause = EndCauseEnum.ServiceNotAllowedForThisLabel;
					}
					context.RemoveEventHandlers();
					return false;
				}
			}

			/// <summary>
			/// Same as the overload above, also keeping ClientReference for the caller.
			/// </summary>
			internal override bool Start( Callback context, string ANr, string BNr, object ClientReference )
			{
				using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
				{
					context.AddEventHandlers();
					if ( context.AccountState == CAccount.StateChangedEventArgs.StateEnum.SignedIn )
					{
						if ( context._Account.SupportedFeatures.Phone2Phone )
						{
							context.ANr = ANr;
							context.BNr = BNr;
							context._ClientReference = ClientReference;
							context.SendSessionStartMessage( context.CallReference, ANr, BNr );
							context.state = StateSessionStarted.Instance;
							context._CallStart = DateTime.Now;
							return true;
						}
						context.EndCause = EndCauseEnum.ServiceNotAllowedForThisLabel;
					}
					context.RemoveEventHandlers();
					return false;
				}
			}

			/// <summary>
			/// With no call running, a sign-out or a lost connection is ignored instead of throwing
			/// as the base class would.
			/// </summary>
			internal override void Disconnected( Callback context )
			{
			}
		}

		#endregion

		#region StateSessionStarted

		/// <summary>
		/// Waits for the connect confirmation; any end before it moves straight to Ended.
		/// </summary>
		private class StateSessionStarted : State
		{
			private static StateSessionStarted _instance = new StateSessionStarted();

			internal static StateSessionStarted Instance
			{
				get { return _instance; }
			}

			internal override void ASideDialing( Callback context )
			{
				context.state = StateASideDialing.Instance;
			}

			internal override void LocalEnd( Callback context )
			{
				context.SendSessionStopMessage( 0 );
				context.RemoveEventHandlers();
				context.EndCause = EndCauseEnum.NormalLocal;
				context.state = StateEnded.Instance;
			}

			/// <summary>
			/// This and every later state share the same end paths. A remote end keeps the given
			/// cause and a disconnect records ConnectionLost; both unsubscribe before moving to
			/// Ended.
			/// </summary>
			internal override void RemoteEnd( Callback context, EndCauseEnum endcause )
			{
				context.EndCause = endcause;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}

			internal override void Disconnected( Callback context )
			{
				context.EndCause = EndCauseEnum.ConnectionLost;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}
		}

		#endregion

		#region StateASideDialing

		/// <summary>
		/// Accepts only ASideRinging, besides the end events.
		/// </summary>
		private class StateASideDialing : State
		{
			private static StateASideDialing _instance = new StateASideDialing();

			internal static StateASideDialing Instance
			{
				get { return _instance; }
			}

			internal override void ASideRinging( Callback context )
			{
				context.state = StateASideRinging.Instance;
			}

			internal override void LocalEnd( Callback context )
			{
				context.SendSessionStopMessage( context.CallReference );
				context.RemoveEventHandlers();
				context.EndCause = EndCauseEnum.NormalLocal;
				context.state = StateEnded.Instance;
			}

			internal override void RemoteEnd( Callback context, EndCauseEnum endcause )
			{
				context.EndCause = endcause;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}

			internal override void Disconnected( Callback context )
			{
				context.EndCause = EndCauseEnum.ConnectionLost;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}
		}

		#endregion

		#region StateASideRinging

		/// <summary>
		/// Accepts only ASideConnected, besides the end events.
		/// </summary>
		private class StateASideRinging : State
		{
			private static StateASideRinging _instance = new StateASideRinging();

			internal static StateASideRinging Instance
			{
				get { return _instance; }
			}

			internal override void ASideConnected( Callback context )
			{
				context.state = StateASideConnected.Instance;
			}

			internal override void LocalEnd( Callback context )
			{
				context.SendSessionStopMessage( context.CallReference );
				context.RemoveEventHandlers();
				context.EndCause = EndCauseEnum.NormalLocal;
				context.state = StateEnded.Instance;
			}

			internal override void RemoteEnd( Callback context, EndCauseEnum endcause )
			{
				context.EndCause = endcause;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}

			internal override void Disconnected( Callback context )
			{
				context.EndCause = EndCauseEnum.ConnectionLost;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}
		}

		#endregion

		#region StateASideConnected

		/// <summary>
		/// Accepts only BSideDialing, besides the end events.
		/// </summary>
		private class StateASideConnected : State
		{
			private static StateASideConnected _instance = new StateASideConnected();

			internal static StateASideConnected Instance
			{
				get { return _instance; }
			}

			internal override void BSideDialing( Callback context )
			{
				context.state = StateBSideDialing.Instance;
			}

			internal override void LocalEnd( Callback context )
			{
				context.SendSessionStopMessage( context.CallReference );
				context.RemoveEventHandlers();
				context.EndCause = EndCauseEnum.NormalLocal;
				context.state = StateEnded.Instance;
			}

			internal override void RemoteEnd( Callback context, EndCauseEnum endcause )
			{
				context.EndCause = endcause;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}

			internal override void Disconnected( Callback context )
			{
				context.EndCause = EndCauseEnum.ConnectionLost;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}
		}

		#endregion

		#region StateBSideDialing

		/// <summary>
		/// Accepts only BSideRinging, besides the end events.
		/// </summary>
		private class StateBSideDialing : State
		{
			private static StateBSideDialing _instance = new StateBSideDialing();

			internal static StateBSideDialing Instance
			{
				get { return _instance; }
			}

			internal override void BSideRinging( Callback context )
			{
				context.state = StateBSideRinging.Instance;
			}

			internal override void LocalEnd( Callback context )
			{
				context.SendSessionStopMessage( context.CallReference );
				context.RemoveEventHandlers();
				context.EndCause = EndCauseEnum.NormalLocal;
				context.state = StateEnded.Instance;
			}

			internal override void RemoteEnd( Callback context, EndCauseEnum endcause )
			{
				context.EndCause = endcause;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}

			internal override void Disconnected( Callback context )
			{
				context.EndCause = EndCauseEnum.ConnectionLost;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}
		}

		#endregion

		#region StateBSideRinging

		private class StateBSideRinging : State
		{
			private static StateBSideRinging _instance = new StateBSideRinging();

			internal static StateBSideRinging Instance
			{
				get { return _instance; }
			}

			/// <summary>
			/// Records ConnectStart before the state change, so StateChanged handlers for
			/// BSideConnected can already read ConnectDuration.
			/// </summary>
			internal override void BSideConnected( Callback context )
			{
				context.ConnectStart = DateTime.UtcNow;
				context.state = StateBSideConnected.Instance;
			}

			internal override void LocalEnd( Callback context )
			{
				context.SendSessionStopMessage( context.CallReference );
				context.RemoveEventHandlers();
				context.EndCause = EndCauseEnum.NormalLocal;
				context.state = StateEnded.Instance;
			}

			internal override void RemoteEnd( Callback context, EndCauseEnum endcause )
			{
				context.EndCause = endcause;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}

			internal override void Disconnected( Callback context )
			{
				context.EndCause = EndCauseEnum.ConnectionLost;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}

			/// <summary>
			/// A repeated B-side ringing notification is accepted and has no effect, since setting
			/// the same state again would throw in the state setter.
			/// </summary>
			internal override void BSideRinging( Callback context )
			{
			}
		}

		#endregion

		#region StateBSideConnected

		/// <summary>
		/// Final connected state: only the end events are accepted, and any further progress
		/// message throws.
		/// </summary>
		private class StateBSideConnected : State
		{
			private static StateBSideConnected _instance = new StateBSideConnected();

			internal static StateBSideConnected Instance
			{
				get { return _instance; }
			}

			internal override void LocalEnd( Callback context )
			{
				context.SendSessionStopMessage( context.CallReference );
				context.RemoveEventHandlers();
				context.EndCause = EndCauseEnum.NormalLocal;
				context.state = StateEnded.Instance;
			}

			internal override void RemoteEnd( Callback context, EndCauseEnum endcause )
			{
				context.EndCause = endcause;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}

			internal override void Disconnected( Callback context )
			{
				context.EndCause = EndCauseEnum.ConnectionLost;
				context.RemoveEventHandlers();
				context.state = StateEnded.Instance;
			}
		}

		#endregion

		#region StateEnded

		private class StateEnded : State
		{
			private static StateEnded _instance = new StateEnded();

			internal static StateEnded Instance
			{
				get { return _instance; }
			}

			/// <summary>
			/// End() after the call has ended does nothing, while every other event in this state
			/// throws.
			/// </summary>
			internal override void LocalEnd( Callback context )
			{
				using ( CLogTrace.FunctionEntry( CLogTrace.ZERO, this ) )
				{
				}
			}
		}
		#endregion
	}
}
