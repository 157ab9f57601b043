/*
 * Runs a user's sign-in session as a state machine with three states: signed out, signing in and
 * signed in. The public Logon, FacebookLogon, CancelLogon and Logoff calls, the connection events
 * and the timer callback all forward to the current singleton state object. That state object
 * changes the account's fields, sends messages through the shared connection and moves the account
 * to its next state. Password sign-in takes two round trips: a logon request, then a reply
 * carrying a nonce, then a hashed-password response. Connection handlers stay attached from the
 * start of sign-in until the account returns to the signed-out state, and a repeating keep-alive
 * timer runs only while signed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb
{

	/// <summary>
	/// This class describes the logon, logoff behaviour of a user
	/// </summary>
	public class CAccount : Operation,Cynotor.Ng.TimersV2.ITimers
	{
		/// <summary>
		/// Read only by SendLogon, which adds the two-factor capability element to the logon
		/// response only while this is true.
		/// </summary>
		private bool _TwoFactorAuthenticationByPhone = false;
		private string _Username = "";
		private string _DisplayName = "";
		private string _PasswordHash = "";
		private string _AccessToken = "";
		private string _UserId = "";
		/// <summary>
		/// Holds one of the three singleton states; code compares states by reference, so any new
		/// state must also be a single shared instance.
		/// </summary>
		private State _State = StateNull.Instance;


		/// <summary>
		/// Tracks whether the four connection handlers are attached, so repeated sign-in attempts
		/// never subscribe them twice and removal only runs after a subscription.
		/// </summary>
		private bool _EventHandlers = false;
		/// <summary>
		/// Handle filled in by the timer library when the keep-alive timer starts;
		/// StopKeepAliveTimer cancels through it only when it is non-null.
		/// </summary>
		private object _SystemReferenceKeepAliveTimer = null;
		/// <summary>
		/// These three dictionaries are replaced as a whole by SaveClientServerSettings and read by
		/// the getClientSetting overloads; they start empty, so lookups before that call return
		/// false.
		/// </summary>
		private Dictionary<string, string> _stringSettingsDic = new Dictionary<string, string>();
		private Dictionary<string, int> _integerSettingsDic = new Dictionary<string, int>();
		private Dictionary<string, bool> _boolSettingsDic = new Dictionary<string, bool>();
		/// <summary>
		/// Starts with every feature off; a successful logon reply can replace it, and Logoff
		/// resets it to all off.
		/// </summary>
		private SupportedFeaturesReadonly _SupportedFeatures = new SupportedFeaturesReadonly(false, false, false, false, false);
		/// <summary>
		/// Raw value last given to the CallerId setter; the getter checks it against the phone list
		/// before returning it.
		/// </summary>
		private string? _CallerId = null;
		/// <summary>
		/// Copied from the logon reply when it carries that element; nothing else in this class
		/// resets it.
		/// </summary>
		public uint WxxProductNr = 0;

		/// <summary>
		/// Sets the profile defaults that Logoff and a drop from the signed-in state restore: the
		/// euro symbol, an empty phone list and an empty inbound number.
		/// </summary>
		internal CAccount()
		{
			CurrencySymbol = "€";
			PhoneNrs = new Account.Profile.PhonenumberList();
			VoipInPhoneNr = "";
		}
		/// <summary>
		/// Every state change goes through this setter, which raises the public events in a fixed
		/// order: StateChanged first, then SignedOut plus clearing of contacts when leaving
		/// signed-in, then SignedIn or SigningIn for the new state.
		/// </summary>
		private State state
		{
			get
			{
				return _State;
			}
			set
			{
				using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
				{

                    global::cynotor.ng.logtrace.TraceFunctionParameter(CLogLevel.Info, "Old state", _State);
                    global::cynotor.ng.logtrace.TraceFunctionParameter(CLogLevel.Info, "New state", value);

                    // Assigning the current state again throws, so each transition method must set
                    // the state only when it really changes.
                    if (_State != value)
					{
						
						// Clearing the display name on sign-out makes DisplayName fall back to the
						// username.
						if(value == StateNull.Instance)
						{
							_DisplayName = String.Empty;
						}
						State oldState = _State;
						_State = value;

						// The old state is captured before the assignment so listeners get both
						// ends of the transition, converted to the public enum.
						if (_StateChanged != null)
						{
							_StateChanged(this, new StateChangedEventArgs(Convert(oldState), Convert(value)));
						}


						// Only a signed-in to other-state change raises SignedOut here; a failed
						// or cancelled sign-in does not pass through this branch.
						if (oldState == StateLoggedOn.Instance)
						{
							if (vccb._iContacts != null)
							{
								vccb._iContacts.ClearVoipClientContacts();
							}

							if (SignedOut != null)
							{
								SignedOut(this, new EventArgs());
							}
						}

						if (value == StateLoggedOn.Instance)
						{
							if (_SignedInEvent != null)
							{
								_SignedInEvent(this, new EventArgs());
							}
						}

						if (value == StateLoggingOn.Instance)
						{
							if (_SigningInEvent != null)
							{
								_SigningInEvent(this, new EventArgs());
							}	
						}
						
						
					}
					else
					{
						throw new Exception("Huh, a statechange without a change...");
					}
				}
			}
		}


		/// <summary>
		/// Base for the three states: every event's default throws InvalidOperationException, so
		/// each state overrides only the events that are valid for it, and an event in the wrong
		/// state reaches the caller as an exception.
		/// </summary>
		private abstract class State
		{
			internal virtual void Cancel(CAccount context )
			{
				throw new InvalidOperationException();
			}
			internal virtual void Logon( CAccount context , string sUsername , string sPasswordHash )
			{
				throw new InvalidOperationException();
			}
			internal virtual void FacebookLogon(CAccount context, string sAccessToken, string sUserId)
			{
				throw new InvalidOperationException();
			}
			internal virtual void ConnectError( CAccount context , string error )
			{
				throw new InvalidOperationException();
			}
			internal virtual void Connected(CAccount context)
			{
				throw new InvalidOperationException();
			}
			internal virtual void Disconnected(CAccount context)
			{
				throw new InvalidOperationException();
			}
			internal virtual void Logoff(CAccount context)
			{
				throw new InvalidOperationException();
			}
			internal virtual void VoipClientContact( CAccount context , Messages.UserAccountMessage.VoipClientContact voipclientcontact )
			{
				throw new InvalidOperationException();
			}
			internal virtual void VoipClientContact(CAccount context, List<Messages.UserAccountMessage.VoipClientContact> lstVoipClientContacts)
			{
				throw new InvalidOperationException();
			}
			internal virtual void LogonFailed( CAccount context , string Error )
			{
				throw new InvalidOperationException();
			}
			internal virtual void LogonAllowed( CAccount context , Messages.UserAccountMessage UserAccountMessage )
			{
				throw new InvalidOperationException();
			}
			internal virtual void LogonSuccess( CAccount context )
			{
				throw new InvalidOperationException();
			}
			internal virtual void GetLabels(CAccount context)
			{
				throw new InvalidOperationException();
			}
			internal virtual void Labels(CAccount context, Labels.LabelList lstLabels)
			{
				throw new InvalidOperationException();
			}
			internal virtual void KeepAliveTimerFired(CAccount context)
			{
				throw new InvalidOperationException();
			}
		    
		}

		/// <summary>
		/// Signed-out state; only Logon, FacebookLogon and a stray contact message are accepted.
		/// </summary>
		private class StateNull : State
		{
			private static readonly StateNull _instance = new StateNull();
			internal static StateNull Instance
			{
				get
				{
					return _instance;
				}
			}
			/// <summary>
			/// The state is switched before anything else, so SigningIn listeners run before the
			/// credentials are stored and before any message is sent.
			/// </summary>
			internal override void Logon( CAccount context , string sUsername , string sPasswordHash )
			{
				using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
				{
					context.state = StateLoggingOn.Instance;
					vccb.state.AccountState = Cynotor.Vccb.State.AccountStateEnum.SigningIn;

					context.AddEventHandlers();

					context._Username = sUsername;
					context._PasswordHash = sPasswordHash;

					// With a live connection the logon request goes out at once; otherwise Start
					// is called and the request is sent later from StateLoggingOn.Connected once
					// the Connected event arrives.
					if( vccb.connection.IsConnected )
					{
						context.SendLogonRequest();
					}
					else
					{
						vccb.connection.Start();
					}
				}
			}

			/// <summary>
			/// Stores the token and user id that StateLoggingOn.Connected checks to choose the
			/// Facebook request over the password request.
			/// </summary>
			internal override void FacebookLogon(CAccount context, string sAccessToken, string sUserId)
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    context.state = StateLoggingOn.Instance;
                    vccb.state.AccountState = Cynotor.Vccb.State.AccountStateEnum.SigningIn;

                    context.AddEventHandlers();
                    context._AccessToken = sAccessToken;
                    context._UserId = sUserId;
					// The username is cleared because this path has none; a successful reply that
					// carries a user name fills it in again.
					context._Username = string.Empty;


                    if( vccb.connection.IsConnected )
                    {
                        context.SendFacebookLogonRequest();
                    }
                    else
                    {
                        vccb.connection.Start();
                    }
                }
			}

			/// <summary>
			/// Only logs; a contact message in this state is tolerated instead of reaching the
			/// throwing base method.
			/// </summary>
			internal override void VoipClientContact( CAccount context , Messages.UserAccountMessage.VoipClientContact voipclientcontact )
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    /// Receiving this in the disconnected state is odd. 
                    global::cynotor.ng.logtrace.Log("Should not be here: State StateNull!");
                }
			}
		}

		/// <summary>
		/// Signing-in state: it waits for the connection, sends the request, runs the nonce
		/// handshake and ends either signed in or back at signed out.
		/// </summary>
		private class StateLoggingOn : State
		{
			private static readonly StateLoggingOn _instance = new StateLoggingOn();
			internal static StateLoggingOn Instance
			{
				get
				{
					return _instance;
				}
			}
			/// <summary>
			/// Cancels the connection, wipes the password credentials, returns to signed out and
			/// detaches the handlers; the Facebook token and user id are left as they are.
			/// </summary>
			internal override void Cancel(CAccount context )
			{
				using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
				{
					vccb.connection.Cancel();
					context._Username = "";
					context._PasswordHash = "";
					context.state = StateNull.Instance;
					context.RemoveEventHandlers();
					vccb.state.AccountState = Cynotor.Vccb.State.AccountStateEnum.Null;
				}
			}
			internal override void VoipClientContact(CAccount context, Messages.UserAccountMessage.VoipClientContact voipclientcontact)
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    global::cynotor.ng.logtrace.Log("Should not be here: State StateLoggingOn!");
                }
			}
			/// <summary>
			/// Moves to signed out and detaches the handlers before showing the error box, so no
			/// further connection events reach this account while the box is up.
			/// </summary>
			internal override void ConnectError( CAccount context , string error )
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    context.state = StateNull.Instance;

                    context.RemoveEventHandlers();

                    vccb.state.AccountState = Cynotor.Vccb.State.AccountStateEnum.Null;

                    // An empty or null error gives the plain message box, and SignedOut is not
                    // raised in that case.
                    if (string.IsNullOrEmpty(error))
                    {
                        vccb._iVisual.ConnectErrorMessageBox("Sign in failed", string.Format("Unable to connect\nPress OK to retry."));
                    }
                    else
                    {
                        string sError;
                        // Any error containing this text is shown as "System Failure", whatever
                        // the rest of the message says.
                        if (error.Contains("Could not create a connection to emergency proxy"))
                        {
                            sError = "System Failure";
                        }
                        else
                        {
                            // Maps the error to a short label: "Connect timeout" stays as it is,
                            // "Tcp connection was closed" becomes "Disconnected", and any text not
                            // listed, such as "Socket reset", becomes "System Failure".
                            switch (error)
                            {
                                case "no internet":
                                case "No internet connection available":
                                case "Connect timeout":
                                case "Disconnected":
                                    sError = error;
                                    break;
                                case "The connection was closed":
                                case "Tcp connection was closed":
                                case "Ssl connection was closed":
                                    sError = "Disconnected";
                                    break;
                                case "No emergency proxies left to connect to":
                                default:
                                    sError = "System Failure";
                                    break;
                            }
                        }

                        // SignedOut is raised here directly, because the state setter raises it
                        // only when leaving the signed-in state.
                        if( context.SignedOut != null )
                        {
                            context.SignedOut( this , new System.EventArgs() );
                        }

                        vccb._iVisual.ConnectErrorMessageBox("Sign in failed", string.Format("Unable to connect\nPress OK to retry.\n\n({0})", sError.Trim()));
                    }
                }
			}

			/// <summary>
			/// Token and user id must both be non-empty to choose the Facebook request; if either
			/// is empty, the password logon request is sent.
			/// </summary>
			internal override void Connected(CAccount context)
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    if ((!string.IsNullOrEmpty(context._AccessToken)) && (!string.IsNullOrEmpty(context._UserId)))
                    {
                        context.SendFacebookLogonRequest();
                    }
                    else
                    {
                        context.SendLogonRequest();
                    }
                    vccb.state.AccountState = Cynotor.Vccb.State.AccountStateEnum.SigningIn;
                }
			}
			/// <summary>
			/// While signing in, a drop only restarts the connection; the state stays the same, so
			/// Connected will resend the request.
			/// </summary>
			internal override void Disconnected(CAccount context)
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    vccb.connection.Start();
                }
			}
			/// <summary>
			/// Shows the server's or the fixed failure text, then clears both kinds of credentials,
			/// returns to signed out, detaches the handlers and cancels the connection.
			/// </summary>
			internal override void LogonFailed( CAccount context , string Error )
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    vccb._iVisual.MessageBox("Login failed", Error);

                    context._Username = "";
                    context._PasswordHash = "";
                    context._AccessToken = "";
                    context._UserId = "";
                    context.state = StateNull.Instance;

                    context.RemoveEventHandlers();

                    vccb.state.AccountState = Cynotor.Vccb.State.AccountStateEnum.Null;

                    vccb.connection.Cancel();
                }
			}

			/// <summary>
			/// Sign-out during sign-in resets the credentials and the profile to the constructor
			/// defaults, stops the keep-alive timer if it was started, and cancels the connection.
			/// </summary>
			internal override void Logoff(CAccount context)
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    context._Username = "";
                    context._PasswordHash = "";
                    context._AccessToken = "";
                    context._UserId = "";

                    context.PhoneNrs.Clear();
                    context.VoipInPhoneNr = "";
                    context.Balance = null;
                    context.CurrencySymbol = "€";

                    vccb.state.AccountState = Cynotor.Vccb.State.AccountStateEnum.Null;

                    context.state = StateNull.Instance;

                    context.RemoveEventHandlers();
                    context.StopKeepAliveTimer();

                    vccb.connection.Cancel();
                }
			}
			/// <summary>
			/// Turns bytes into uppercase hex with no separators: {0x0A, 0xFF} gives "0A-FF" from
			/// BitConverter and then "0AFF".
			/// </summary>
			public static string ByteArrayToString(byte[] ba)
			{
				return BitConverter.ToString(ba).Replace("-", "");
			}
			/// <summary>
			/// Builds the nonce-based logon response from the stored username and password hash
			/// together with the nonce and tick sent by the server.
			/// </summary>
			internal override void LogonAllowed( CAccount context , Messages.UserAccountMessage UserAccountMessage )
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    // The username is lower-cased before hashing, so "Alice" and "alice" give the
                    // same first hash; the password hash is used as stored.
                    string s1 = string.Format("{0}:{1}", context._Username.ToLower(), context._PasswordHash);

                    byte[] h1 = global::cynotor.ng.encryption.md5.Get(s1).HashBytes;
                    // The nonce is hashed as its UTF-8 bytes, and the tick as the 8 bytes
                    // BitConverter gives for a ulong in machine byte order.
                    byte[] h2 = Encoding.UTF8.GetBytes(UserAccountMessage.iePasswordNonce.m_cNonceValue.Value);
                    byte[] h3 = BitConverter.GetBytes(UserAccountMessage.iePasswordNonce.m_uc64TimerTick.Value);

                    // Combine places a ':' byte between the parts, so this is MD5(nonce bytes ':'
                    // tick bytes).
                    byte[] h2h3 = global::cynotor.ng.encryption.md5.Get(context.Combine(h2, h3)).HashBytes;

                    // The final value is MD5(h1 ':' h2h3) as lower-case hex; the nonce and tick
                    // are sent back unchanged with it.
                    string sCalculatedPassword = global::cynotor.ng.encryption.md5.Get(context.Combine(h1, h2h3)).Hash.ToLower();

                    context.SendLogon(UserAccountMessage.iePasswordNonce.m_cNonceValue.Value, UserAccountMessage.iePasswordNonce.m_uc64TimerTick.Value, sCalculatedPassword);
                }
			}
			/// <summary>
			/// Entering signed-in raises SignedIn; contacts are cleared so that the contact list
			/// that follows starts from empty, and then the keep-alive timer starts.
			/// </summary>
			internal override void LogonSuccess( CAccount context )
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    context.state = StateLoggedOn.Instance;
                    vccb.state.AccountState = Cynotor.Vccb.State.AccountStateEnum.SignedIn;

                    if (vccb._iContacts != null)
                        vccb._iContacts.ClearVoipClientContacts();

                    context.StartKeepAliveTimer();
                }
			}
		}

		/// <summary>
		/// Signed-in state: it adds contacts, sends keep-alives, and handles logoff or a dropped
		/// connection.
		/// </summary>
		private class StateLoggedOn : State
		{
			private static readonly StateLoggedOn _instance = new StateLoggedOn();
			internal static StateLoggedOn Instance
			{
				get
				{
					return _instance;
				}
			}

			/// <summary>
			/// A drop resets the profile to its defaults and stops the keep-alive, but it keeps the
			/// credentials and the handlers, so the restarted connection can sign in again by
			/// itself through StateLoggingOn.Connected.
			/// </summary>
			internal override void Disconnected(CAccount context)
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    context.PhoneNrs.Clear();
                    context.VoipInPhoneNr = "";
                    context.Balance = null;
                    context.CurrencySymbol = "€";
                    context.StopKeepAliveTimer();
                    // Start is called before the switch to signing-in; the switch still raises
                    // SignedOut and clears contacts through the state setter.
                    vccb.connection.Start();
                    context.state = StateLoggingOn.Instance;
                    vccb.state.AccountState = Cynotor.Vccb.State.AccountStateEnum.SigningIn;
                }
			}

			/// <summary>
			/// Clears the credentials and the profile, then moves to signed out, which raises
			/// SignedOut, before detaching the handlers, stopping the timer and cancelling the
			/// connection.
			/// </summary>
			internal override void Logoff(CAccount context)
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    context._AccessToken = "";
                    context._UserId = "";
                    context._Username = "";
                    context._PasswordHash = "";

                    context.PhoneNrs.Clear();
                    context.VoipInPhoneNr = "";
                    context.Balance = null;
                    context.CurrencySymbol = "€";

                    vccb.state.AccountState = Cynotor.Vccb.State.AccountStateEnum.Null;

                    context.state = StateNull.Instance;

                    context.RemoveEventHandlers();
                    context.StopKeepAliveTimer();

                    vccb.connection.Cancel();
                }
			}
			/// <summary>
			/// Contacts are passed on only when a contacts sink is registered; otherwise they are
			/// dropped.
			/// </summary>
			internal override void VoipClientContact( CAccount context , Messages.UserAccountMessage.VoipClientContact voipclientcontact )
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    if (vccb._iContacts != null)
                    {
                        vccb._iContacts.AddContact(voipclientcontact);
                    }
                }
			}
			/// <summary>
			/// Only this state sends keep-alives; a timer firing in any other state reaches the
			/// base method and throws.
			/// </summary>
			internal override void KeepAliveTimerFired(CAccount context)
			{
                using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
                {
                    context.SendKeepAliveMessage();
                }
			}
		}
		/// <summary>
		/// Timer callback for the keep-alive timer; the system and client references are ignored
		/// and the call goes to the current state.
		/// </summary>
		void Cynotor.Ng.TimersV2.ITimers.Expired(object systemReference, object clientReference)
		{
			using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
			{
				state.KeepAliveTimerFired(this);
			}
		}
		/// <summary>
		/// These four handlers are attached only between AddEventHandlers and RemoveEventHandlers;
		/// each one forwards to the current state.
		/// </summary>
		private void connection_ConnectError(object sender, Connection.ConnectErrorEventArgs e)
		{
			using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
			{
				state.ConnectError(this, e.SocketError);
			}
		}

		private void Connection_Connected(object sender, EventArgs e)
		{
			using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
			{
				state.Connected(this);
			}
		}

		private void Connection_Disconnected(object sender, EventArgs e)
		{
			using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
			{
				state.Disconnected(this);
			}
		}
		
		/// <summary>
		/// Routes server messages by type; a message without a user-account part or without a type
		/// element is ignored.
		/// </summary>
		private void Connection_Message(object sender, MessageEventArgs e)
		{
			using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
			{
				if (e.UserAccountMessage != null && e.UserAccountMessage.ieMessageType.Present)
				{
					switch (e.UserAccountMessage.ieMessageType.m_eMessageType.Value)
					{
						// These types are accepted here but not acted on.
						case Messages.UserAccountMessage.EMessageType.eConnectionParameters:
						case Messages.UserAccountMessage.EMessageType.eAddVoipContact:
						case Messages.UserAccountMessage.EMessageType.eUpdateVoipContact:
						case Messages.UserAccountMessage.EMessageType.eRemoveVoipContact:
						case Messages.UserAccountMessage.EMessageType.eClientSettings:
							break;

						// Each contact in the list is passed to the state separately, so only the
						// signed-in state stores them and the other states just log.
						case Messages.UserAccountMessage.EMessageType.eVoipClientContacts:
							{
								if (e.UserAccountMessage.ieaVoipClientContact.Present)
								{
									foreach (Messages.UserAccountMessage.VoipClientContact voipClientContact in e.UserAccountMessage.ieaVoipClientContact)
									{
										state.VoipClientContact(this, voipClientContact);
									}
								}
							}
							break;

						// First reply of password sign-in: only an allowed response with a nonce
						// goes on to the hashed response, and anything else throws out of the
						// handler.
						case Messages.UserAccountMessage.EMessageType.eLogonRequestReply:
							{
								if (e.UserAccountMessage.ieUserResponse.Present)
								{
									if (e.UserAccountMessage.ieUserResponse.m_eResponse.Value == Messages.UserAccountMessage.UserResponse.EResponse.eAllowed)
									{
										if (e.UserAccountMessage.iePasswordNonce.Present)
										{
											state.LogonAllowed(this, e.UserAccountMessage);
										}
										else
										{
											throw new Exception("Passwordnonce is missing");
										}
									}
									else
									{
										// For a refusal at this step, the server's own description
										// becomes the exception message.
										throw new Exception(e.UserAccountMessage.ieUserResponse.m_sDescription.Value);
									}
								}
								else
								{
									throw new Exception("No Userresponse present");
								}
							}
							break;

						// Handles both the final password reply and the Facebook reply; the
						// Facebook one must also carry a result element and stops early when that
						// result reports failure.
						case Messages.UserAccountMessage.EMessageType.eLogonResponseReply:
						case Messages.UserAccountMessage.EMessageType.eFacebookLogonRequest:
							{
								if ( e.UserAccountMessage.ieMessageType.m_eMessageType.Value == Messages.UserAccountMessage.EMessageType.eFacebookLogonRequest )
								{
									if ( e.UserAccountMessage.ieResult.Present )
									{
										if ( !e.UserAccountMessage.ieResult.m_bSuccess )
										{
											state.LogonFailed(this, e.UserAccountMessage.ieResult.m_sError);
											return;
										}
									}
									else
									{
										throw new Exception("Result is not present");
									}
								}

								// On an allowed response, profile fields are copied only when
								// their element is present, and LogonSuccess runs last, after all
								// of them are stored.
								if (e.UserAccountMessage.ieUserResponse.Present)
								{
									switch (e.UserAccountMessage.ieUserResponse.m_eResponse.Value)
									{
										case Messages.UserAccountMessage.UserResponse.EResponse.eAllowed:
											{
												if (e.UserAccountMessage.ieUserName.Present)
												{
													// This replaces the username given at logon, or the
													// empty one left by FacebookLogon.
													_Username = e.UserAccountMessage.ieUserName.m_sUserName;
												}

												if (e.UserAccountMessage.ieDisplayName.Present)
												{
													_DisplayName = e.UserAccountMessage.ieDisplayName.m_sDisplayName;
												}

												if (e.UserAccountMessage.ieWxxInfo.Present)
												{
													WxxProductNr = e.UserAccountMessage.ieWxxInfo.m_iWxxProductNr.Value;
												}


												// Numbers are added to the existing list without
												// clearing it first, each starting with CallerId
												// off; the list is cleared on logoff and on a drop
												// from the signed-in state.
												if (e.UserAccountMessage.iePhoneNrInfo.Present)
												{

													foreach (Messages.UserAccountMessage.PhoneNrInfo phoneNrInfo in e.UserAccountMessage.iePhoneNrInfo)
													{

														PhoneNrs.Add(new Account.Profile.PhoneNrInfo 
														{ 
															PhoneNr = phoneNrInfo.m_sPhoneNr, 
															Verified = phoneNrInfo.m_bVerified, 
															PhoneNrType = ExtensionMethods.Convert((Messages.UserAccountMessage.VoipClientContact.EPhoneNrType)phoneNrInfo.m_ePhoneNrType),
															CallerId = false
														});
													}
												}

												// An empty inbound number in the reply keeps the
												// previous value.
												if (e.UserAccountMessage.ieVoipInNr.Present)
												{
													if (e.UserAccountMessage.ieVoipInNr.m_sPhoneNr != "")
														VoipInPhoneNr = e.UserAccountMessage.ieVoipInNr.m_sPhoneNr;
												}

												// The country falls back to cUnknown when the reply
												// has none, so a value from an earlier sign-in is
												// not kept.
												if (e.UserAccountMessage.ieCountry.Present)
												{
													eCountry = (Ng.Misc.NumberPlan.ECountry)e.UserAccountMessage.ieCountry.m_iCountry.Value;
												}
												else
												{
													eCountry = Ng.Misc.NumberPlan.ECountry.cUnknown;
												}

												// Setting SupportedFeatures raises
												// SupportedFeaturesChanged; without this element the
												// features keep their previous values.
												if (e.UserAccountMessage.ieOptions.Present)
												{
													SupportedFeatures = new SupportedFeaturesReadonly(
														e.UserAccountMessage.ieOptions.m_bVoipCall, 
														e.UserAccountMessage.ieOptions.m_bLocalAccess, 
														e.UserAccountMessage.ieOptions.m_bPhone2Phone,
														e.UserAccountMessage.ieOptions.m_bSMS,
														e.UserAccountMessage.ieOptions.m_bCallerID);
												}

												if (e.UserAccountMessage.iePublicAddress.Present)
												{
													PublicAddress = e.UserAccountMessage.iePublicAddress.m_cPublicAddress;
												}

												object o;
												// Starts the client-settings request before the
												// state change, so it is issued while the account is
												// still signing in.
												Cynotor.Vccb.CodeBase.Session.ConnectionServer.ClientSettingsServer.CSend.Start(null, out o);

												state.LogonSuccess(this);
											}
											break;
										// A plain refusal gets a fixed message instead of any text
										// from the server.
										case Messages.UserAccountMessage.UserResponse.EResponse.eNotAllowed:
											state.LogonFailed(this, "The username/password is invalid");
											break;
										default:
											state.LogonFailed(this,"Unknown error, try again later");
											break;
									}
								}
								else
								{
									throw new Exception("UserResponse is not present");
								}
							}
							break;

						// The signed raw value is divided by -100000: -250000 gives 2.5, and
						// 150000 gives -1.5.
						case Messages.UserAccountMessage.EMessageType.eGetBalanceResponse:
							{
								if (e.UserAccountMessage.ieBalance.Present)
								{
									Balance = ((decimal)e.UserAccountMessage.ieBalance.m_i64Balance.Value) / -100000;
									CurrencySymbol = e.UserAccountMessage.ieBalance.m_sCurrency.Value;
									// Replacement works on substrings: "EUR" becomes "€", "USD"
									// becomes "$", and other codes, such as "CHF", stay as sent.
									CurrencySymbol = CurrencySymbol.Replace("EUR", "€");
									CurrencySymbol = CurrencySymbol.Replace("USD", "$");
									CurrencySymbol = CurrencySymbol.Replace("GBP", "£");

									// Listeners get the new amount right away; the add accessor of
									// BalanceChangedEvt gives later subscribers the value stored
									// here.
									_BalanceChangedEvt?.Invoke((decimal)Balance);
								}
								else
								{
									throw new Exception("Balance info is not present");
								}
							}
							break;

						// Only tells the contacts sink that the list has ended; the reply's
						// contents are not read.
						case Messages.UserAccountMessage.EMessageType.eGetLabelsResponse:
							{
								vccb._iContacts.LastContactReceived();
							}
							break;

						default:
							{
								global::cynotor.ng.logtrace.Log("Unknown message received");
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Explicit interface implementation that forwards without a state check; only the
		/// signing-in state handles Cancel, so in any other state it throws.
		/// </summary>
		void Operation.Cancel()
		{
			using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
			{
				state.Cancel(this);
			}
		}

		/// <summary>
		/// Raised on leaving the signed-in state, and on a connection error that carries text
		/// during sign-in.
		/// </summary>
		public event EventHandler SignedOut;

		/// <summary>
		/// Raised from the SupportedFeatures setter, including the all-off reset done by Logoff.
		/// </summary>
		public event EventHandler<SupportedFeaturesEventArgs> SupportedFeaturesChanged;

		/// <summary>
		/// Immutable set of feature flags: the setters are private and only the constructor assigns
		/// them.
		/// </summary>
		public class SupportedFeaturesReadonly
		{
			public bool VoipCall { get; private set; }
			public bool LocalAccess { get; private set; }
			public bool Phone2Phone { get; private set; }
			public bool SMS { get; private set; }
			public bool CallerId { get; private set; }

			public SupportedFeaturesReadonly(bool voipCall, bool localAccess, bool phone2Phone, bool sms, bool callerId)
			{
				VoipCall = voipCall;
				LocalAccess = localAccess;
				Phone2Phone = phone2Phone;
				SMS = sms;
				CallerId = callerId;
			}
		}
		/// <summary>
		/// Carries the same five flags as SupportedFeaturesReadonly, copied one by one in the
		/// SupportedFeatures setter.
		/// </summary>
		public class SupportedFeaturesEventArgs : EventArgs
		{
			public bool VoipCall { get; private set; }
			public bool LocalAccess { get; private set; }
			public bool Phone2Phone { get; private set; }
			public bool SMS { get; private set; }
			public bool CallerId { get; private set; }

			public SupportedFeaturesEventArgs(bool VoipCall, bool LocalAccess, bool Phone2Phone , bool SMS , bool CallerId)
			{
				this.VoipCall = VoipCall;
				this.LocalAccess = LocalAccess;
				this.Phone2Phone = Phone2Phone;
				this.SMS = SMS;
				this.CallerId = CallerId;
			}
		}

		/// <summary>
		/// These three checks compare the state reference directly and do not go through the
		/// logging setter.
		/// </summary>
		public bool IsLoggedOff
		{
			get
			{
				return (_State == StateNull.Instance);
			}
		}
		public bool IsLoggedOn
		{
			get
			{
				return (_State == StateLoggedOn.Instance);
			}
		}
		public bool IsLoggingOn
		{
			get
			{
				return (_State == StateLoggingOn.Instance);
			}
		}
		/// <summary>
		/// Starts as "€", is replaced from balance replies, and is reset to "€" on logoff and on a
		/// drop from the signed-in state.
		/// </summary>
		public string CurrencySymbol { get; private set; }

		public string VoipInPhoneNr { get; internal set; }

		public Ng.Misc.NumberPlan.ECountry eCountry { get; internal set; }

		public Account.Profile.PhonenumberList PhoneNrs { get; internal set; }

		public Ng.Messaging.CIpAddressField PublicAddress { get; internal set; }

		/// <summary>
		/// Uses a fresh NumberFormatInfo, so the output does not depend on the thread's culture:
		/// symbol "€", value 2.5 and 2 digits give "€ 2.50".
		/// </summary>
		public string CurrencyToString( string symbol, decimal value, int DecimalDigits)
		{
			NumberFormatInfo customFormatInfo = new NumberFormatInfo();
			customFormatInfo.CurrencyDecimalDigits = DecimalDigits;
			customFormatInfo.CurrencySymbol = symbol + " ";

			string s = value.ToString("C", customFormatInfo);

			return s;
		}
		/// <summary>
		/// Null until a balance reply arrives, and reset to null on logoff or a drop;
		/// BalanceChangedEvt replays it only when it is non-null.
		/// </summary>
		private decimal? Balance = null;
		/// <summary>
		/// Uses the server-sent display name when it is set, and otherwise the username, which is
		/// empty after a Facebook logon until a reply fills it in.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if( _DisplayName != string.Empty )
				{
					return _DisplayName;
				}

				return _Username;
			}
		}

		internal string Username
		{
			get
			{
				return _Username;
			}
		}

		/// <summary>
		/// Counts all numbers except inbound VoIP ones: a list with one mobile, one landline and
		/// one VoipIn number gives 2.
		/// </summary>
		public int PhoneNrCount
		{
			get
			{
				int iResult = 0;
				foreach (Account.Profile.PhoneNrInfo phoneNrInfo in PhoneNrs)
				{
					if (phoneNrInfo.PhoneNrType != Account.Profile.PhoneNrInfo.EPhoneNrType.VoipIn)
						++iResult;
				}
				return iResult;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Marks every entry with this exact number as verified; an unknown number changes nothing.
		/// </summary>
		public void SetVerified(string phonenr)
		{
			foreach (Account.Profile.PhoneNrInfo phoneNrInfo in this.PhoneNrs)
			{
				if (phoneNrInfo.PhoneNr == phonenr)
				{
					phoneNrInfo.Verified = true;
				}
			}
		}

		/// <summary>
		/// The stored value is returned only if it is empty, equals the inbound number, or matches
		/// a verified phone entry that is flagged as caller id; otherwise the getter returns "".
		/// </summary>
		public string CallerId
		{
			get
			{
			    // The empty string and the inbound number skip the phone-list check.
			    if (_CallerId == "" || _CallerId == VoipInPhoneNr)
					return _CallerId;
					
				foreach (Account.Profile.PhoneNrInfo phoneNrInfo in PhoneNrs)
				{
					if (_CallerId == phoneNrInfo.PhoneNr && phoneNrInfo.CallerId && phoneNrInfo.Verified)
					{
						return phoneNrInfo.PhoneNr;
					}
				}

				return "";

			}

			// Stores the raw value and sets the flag on every verified entry with the same number,
			// clearing it on all others; setting "123" when "123" is unverified flags nothing, so
			// the getter then returns "".
			set
			{
				_CallerId = value;
				foreach (Account.Profile.PhoneNrInfo phoneNrInfo in PhoneNrs)
				{
					if (phoneNrInfo.PhoneNr == value && phoneNrInfo.Verified)
					{
						phoneNrInfo.CallerId = true;
					}
					else
						phoneNrInfo.CallerId = false;
				}
			}
		}
		public delegate void BalanceChangedEvent(decimal  balance);
		private event BalanceChangedEvent _BalanceChangedEvt;
		/// <summary>
		/// A new subscriber is called at once with the known balance, so it does not wait for the
		/// next balance reply.
		/// </summary>
		public event BalanceChangedEvent BalanceChangedEvt
		{
			add
			{
				_BalanceChangedEvt += value;
				// CurrencySymbol is set from the constructor onward, so in practice Balance
				// decides whether the immediate call happens.
				if (CurrencySymbol != null && Balance != null)
				{
					value((decimal)Balance);
				}
			}

			remove
			{
				_BalanceChangedEvt -= value;
			}
		}

		/// <summary>
		/// Maps the internal singleton states to the public enum; Unknown and Started are never
		/// produced here.
		/// </summary>
		private StateChangedEventArgs.StateEnum Convert(State internalState)
		{
			if (internalState == StateNull.Instance)
			{
				return StateChangedEventArgs.StateEnum.Null;
			}
			if (internalState == StateLoggingOn.Instance)
			{
				return StateChangedEventArgs.StateEnum.SigningIn;
			}
			if (internalState == StateLoggedOn.Instance)
			{
				return StateChangedEventArgs.StateEnum.SignedIn;
			}

			// Reached only by a State object other than the three singletons.
			throw new Exception(string.Format("Unconvertable state {0} encountered", internalState));
		}

		public class StateChangedEventArgs : EventArgs
		{
			public StateChangedEventArgs(StateEnum oldState, StateEnum newState)
			{
				OldState = oldState;
				NewState = newState;
			}

			/// <summary>
			/// Unknown is used only for the first call a new StateChanged subscriber gets.
			/// </summary>
			public enum StateEnum
			{
				Unknown,
				Null,
				Started,
				SigningIn,
				SignedIn
			}

			public StateEnum OldState { get; private set; }
			public StateEnum NewState { get; private set; }
		}
		public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs e);
		private event StateChangedEventHandler _StateChanged;
		/// <summary>
		/// Each new subscriber is called at once with Unknown as the old state and the current
		/// state as the new one, so it can set itself up without a separate query.
		/// </summary>
		public event StateChangedEventHandler StateChanged
		{
			add
			{
				_StateChanged += value;

				value(this, new StateChangedEventArgs(StateChangedEventArgs.StateEnum.Unknown, Convert(_State)));
			}

			remove
			{
				_StateChanged -= value;
			}
		}

		public delegate void SignedInEventHandler(object sender, EventArgs e);
		private event SignedInEventHandler _SignedInEvent;
		/// <summary>
		/// A subscriber added while already signed in is called once at once; otherwise it waits
		/// for the next move to signed-in.
		/// </summary>
		public event SignedInEventHandler SignedInEvent
		{
			add
			{
				_SignedInEvent += value;

				if (_State == StateLoggedOn.Instance)
				{
					value(this, new EventArgs());
				}
			}
			remove
			{
				_SignedInEvent -= value;
			}
		}

		public delegate void SigningInEventHandler(object sender, EventArgs e);
		private event SigningInEventHandler _SigningInEvent;
		/// <summary>
		/// Same replay rule as SignedInEvent, applied to the signing-in state.
		/// </summary>
		public event SigningInEventHandler SigningInEvent
		{
			add
			{
				_SigningInEvent += value;

				if (_State == StateLoggingOn.Instance)
				{
					value(this, new EventArgs());
				}
			}
			remove
			{
				_SigningInEvent -= value;
			}
		}

		/// <summary>
		/// The tile update runs after the state call; in a state other than signed out the call
		/// throws and the tile is not updated.
		/// </summary>
		public void Logon( string Username , string PasswordHash )
		{
			using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
			{
				state.Logon( this , Username , PasswordHash );
				vccb._iMisc.UpdateTileLogon();
			}
		}

		/// <summary>
		/// Only a signing-in session can be cancelled; from signed out nothing happens, and from
		/// signed in the base Cancel throws before the tile update.
		/// </summary>
		public void CancelLogon( )
		{
			using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
			{
				if( state != StateNull.Instance )
				{
					state.Cancel(this);
				}
				vccb._iMisc.UpdateTileLogoff();
			}
		}

		/// <summary>
		/// The feature reset happens first and raises SupportedFeaturesChanged even when already
		/// signed out.
		/// </summary>
		public void Logoff()
		{
			using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
			{
				this.SupportedFeatures = new SupportedFeaturesReadonly(false, false, false, false, false); 		
				if( state != StateNull.Instance )
				{
					state.Logoff(this);
				}
				vccb._iMisc.UpdateTileLogoff();
			}
		}

		/// <summary>
		/// Stores the capability flag; it affects only the next SendLogon.
		/// </summary>
		public void SetTwoFactorCapabilityByPhoneNumber(bool bPhoneNumber)
		{
			this._TwoFactorAuthenticationByPhone = bPhoneNumber;
		}

		public bool GetTwoFactorCapabilityByPhoneNumber()
		{
			return this._TwoFactorAuthenticationByPhone;
		}
		
		/// <summary>
		/// Forwards to the current state, whose GetLabels throws InvalidOperationException unless
		/// that state overrides it.
		/// </summary>
		public void GetLabels()
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				state.GetLabels(this);
			}
		}

		/// <summary>
		/// Behaves like Logon: accepted only in the signed-out state, followed by a tile update.
		/// </summary>
		public void FacebookLogon(string AccessToken, string UserId)
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				state.FacebookLogon(this, AccessToken, UserId);
				vccb._iMisc.UpdateTileLogon();
			}
		}

		/// <summary>
		/// Subscribes the four connection handlers once per session; it is called by both
		/// signed-out logon paths.
		/// </summary>
		private void AddEventHandlers()
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				if ( !_EventHandlers
					)
				{
					_EventHandlers = true;

					vccb.connection.ConnectErrorEvent += new Connection.ConnectErrorEventHandler(connection_ConnectError);
					vccb.connection.ConnectedEvent += new EventHandler(Connection_Connected);
					vccb.connection.DisconnectedEvent += new EventHandler(Connection_Disconnected);
					vccb.connection.MessageEvent += new MessageEventHandler(Connection_Message);
					
				}
			}
		}

		/// <summary>
		/// New delegates with the same target and method are equal to the ones added earlier, so
		/// these removals detach the handlers that AddEventHandlers attached.
		/// </summary>
		private void RemoveEventHandlers()
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				if ( _EventHandlers )
				{
					_EventHandlers = false;

					vccb.connection.ConnectErrorEvent -= new Connection.ConnectErrorEventHandler(connection_ConnectError);
					vccb.connection.ConnectedEvent -= new EventHandler(Connection_Connected);
					vccb.connection.DisconnectedEvent -= new EventHandler(Connection_Disconnected);
					vccb.connection.MessageEvent -= new MessageEventHandler(Connection_Message);
				}
			}
		}

		/// <summary>
		/// The logon request carries only its type; the server's reply to it brings the nonce used
		/// in LogonAllowed.
		/// </summary>
		private void SendLogonRequest()
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				// The message object is a shared instance, so each sender clears it first to keep
				// fields from an earlier message out of this one.
				Messages.UserAccountMessage.Instance.Clear();
				Messages.UserAccountMessage.Instance.ieMessageType.Present = true;
				Messages.UserAccountMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.UserAccountMessage.EMessageType.eLogonRequest;
				vccb.connection.Send(Messages.UserAccountMessage.Instance);
			}
		}

		/// <summary>
		/// Builds the Facebook request: token and user id plus application version, connection
		/// type, device id, OS version, model and languages, all in one message.
		/// </summary>
		private void SendFacebookLogonRequest()
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				Messages.UserAccountMessage.Instance.Clear();

				Messages.UserAccountMessage.Instance.ieMessageType.Present = true;
				Messages.UserAccountMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.UserAccountMessage.EMessageType.eFacebookLogonRequest;

				Messages.UserAccountMessage.Instance.ieFacebookAccessProperties.Present = true;
				Messages.UserAccountMessage.Instance.ieFacebookAccessProperties.m_sAccessToken = new Ng.Messaging.CStringField(_AccessToken);
				Messages.UserAccountMessage.Instance.ieFacebookAccessProperties.m_sUserId = new Ng.Messaging.CStringField(_UserId);

				Messages.UserAccountMessage.Instance.ieVersionInformation.Present = true;
				Messages.UserAccountMessage.Instance.ieVersionInformation.m_sApplicationId = new Ng.Messaging.CStringField(vccb.ApplicationName);
				Messages.UserAccountMessage.Instance.ieVersionInformation.m_uiMajor = new Ng.Messaging.CUIntField((uint)vccb.ApplicationMajorVersion);
				Messages.UserAccountMessage.Instance.ieVersionInformation.m_uiMinor = new Ng.Messaging.CUIntField((uint)vccb.ApplicationMinorVersion);
				Messages.UserAccountMessage.Instance.ieVersionInformation.m_uiBuild = new Ng.Messaging.CUIntField((uint)vccb.ApplicationBuildNumber);
				Messages.UserAccountMessage.Instance.ieVersionInformation.m_ePlatform.Value = vccb._iMisc.Platform;

				Messages.UserAccountMessage.Instance.ieApplicationInfo.Present = true;
				Messages.UserAccountMessage.Instance.ieApplicationInfo.m_sName = new Ng.Messaging.CStringField(vccb.ApplicationName);
				Messages.UserAccountMessage.Instance.ieApplicationInfo.m_sVersion = new Ng.Messaging.CStringField(vccb.ApplicationVersion);

				// GetConnectionType returns the enum and also gives the readable description
				// through its out parameter.
				Messages.UserAccountMessage.Instance.ieConnectionType.Present = true;
				string sConnectionType;
				Messages.UserAccountMessage.Instance.ieConnectionType.m_eConnectionType.Value = vccb._iMisc.GetConnectionType(out sConnectionType);
				Messages.UserAccountMessage.Instance.ieConnectionType.m_sDescription.Value = sConnectionType;

				Messages.UserAccountMessage.Instance.ieDeviceIdentifier.Present = true;
				Messages.UserAccountMessage.Instance.ieDeviceIdentifier.m_sDeviceIdentifier = new Ng.Messaging.CStringField(vccb._iMisc.GetDeviceId());

				Messages.UserAccountMessage.Instance.ieDevicePlatformInformation.Present = true;
				Messages.UserAccountMessage.Instance.ieDevicePlatformInformation.m_sVersion = new Ng.Messaging.CStringField(vccb._iMisc.GetOsVersion());

				Messages.UserAccountMessage.Instance.ieDeviceModelInformation.Present = true;
				Messages.UserAccountMessage.Instance.ieDeviceModelInformation.m_sModel = new Ng.Messaging.CStringField(string.Format("{0} {1}", vccb._iMisc.GetDeviceManufacturer(), vccb._iMisc.GetDeviceModel()));
				
				string sAppLanguage, sDeviceLanguage;
				Messages.UserAccountMessage.Language.ELanguageType ELanguageType;
				vccb._iMisc.GetLanguages(out ELanguageType, out sAppLanguage, out sDeviceLanguage);
				Messages.UserAccountMessage.Instance.ieLanguage.Present = true;
				Messages.UserAccountMessage.Instance.ieLanguage.m_eLanguageType.Value = ELanguageType;
				Messages.UserAccountMessage.Instance.ieLanguage.m_sAppLanguage.Value = sAppLanguage;
				Messages.UserAccountMessage.Instance.ieLanguage.m_sDeviceLanguage.Value = sDeviceLanguage;
				vccb.connection.Send(Messages.UserAccountMessage.Instance);
			}
		}

		/// <summary>
		/// Second step of password sign-in: the nonce and tick are returned as received, together
		/// with the username and the computed password.
		/// </summary>
		private void SendLogon( string PasswordNonce , ulong Timertick , string CalculatedPassword )
		{
			using( Ng.LogTrace.CLogTrace.FunctionEntry( CLogLevel.Info ))
			{
				Messages.UserAccountMessage.Instance.Clear();
				Messages.UserAccountMessage.Instance.ieMessageType.Present = true;
				Messages.UserAccountMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.UserAccountMessage.EMessageType.eLogonResponse;

				Messages.UserAccountMessage.Instance.iePasswordNonce.Present = true;
				Messages.UserAccountMessage.Instance.iePasswordNonce.m_cNonceValue = new Ng.Messaging.CStringField(PasswordNonce);
				Messages.UserAccountMessage.Instance.iePasswordNonce.m_uc64TimerTick = new Ng.Messaging.CUInt64Field(Timertick);

				Messages.UserAccountMessage.Instance.ieUserInfo.Present = true;
				Messages.UserAccountMessage.Instance.ieUserInfo.m_cUserName = new Ng.Messaging.CStringField(_Username);
				Messages.UserAccountMessage.Instance.ieUserInfo.m_cPassword = new Ng.Messaging.CStringField(CalculatedPassword);

				// The capability element is left out, not sent as false, when the flag is off.
				if (this._TwoFactorAuthenticationByPhone == true)
				{
					Messages.UserAccountMessage.Instance.ieTwoFactorAuthenticationCapabilities.Present = true;
					Messages.UserAccountMessage.Instance.ieTwoFactorAuthenticationCapabilities.m_bPhoneNumber = (Ng.Messaging.CBoolField)this._TwoFactorAuthenticationByPhone;
				}

				Messages.UserAccountMessage.Instance.ieVersionInformation.Present = true;
				Messages.UserAccountMessage.Instance.ieVersionInformation.m_sApplicationId = new Ng.Messaging.CStringField(vccb.ApplicationName);
				Messages.UserAccountMessage.Instance.ieVersionInformation.m_uiMajor = new Ng.Messaging.CUIntField((uint)vccb.ApplicationMajorVersion);
				Messages.UserAccountMessage.Instance.ieVersionInformation.m_uiMinor = new Ng.Messaging.CUIntField((uint)vccb.ApplicationMinorVersion);
				Messages.UserAccountMessage.Instance.ieVersionInformation.m_uiBuild = new Ng.Messaging.CUIntField((uint)vccb.ApplicationBuildNumber);
				Messages.UserAccountMessage.Instance.ieVersionInformation.m_ePlatform.Value = vccb._iMisc.Platform;

				Messages.UserAccountMessage.Instance.ieApplicationInfo.Present = true;
				Messages.UserAccountMessage.Instance.ieApplicationInfo.m_sName = new Ng.Messaging.CStringField(vccb.ApplicationName);
				Messages.UserAccountMessage.Instance.ieApplicationInfo.m_sVersion = new Ng.Messaging.CStringField(vccb.ApplicationVersion);

				Messages.UserAccountMessage.Instance.ieConnectionType.Present = true;
				string sConnectionType;
				Messages.UserAccountMessage.Instance.ieConnectionType.m_eConnectionType.Value = vccb._iMisc.GetConnectionType(out sConnectionType);
				Messages.UserAccountMessage.Instance.ieConnectionType.m_sDescription.Value = sConnectionType;

				Messages.UserAccountMessage.Instance.ieDeviceIdentifier.Present = true;
				Messages.UserAccountMessage.Instance.ieDeviceIdentifier.m_sDeviceIdentifier = new Ng.Messaging.CStringField(vccb._iMisc.GetDeviceId());

				Messages.UserAccountMessage.Instance.ieDevicePlatformInformation.Present = true;
				Messages.UserAccountMessage.Instance.ieDevicePlatformInformation.m_sVersion = new Ng.Messaging.CStringField(vccb._iMisc.GetOsVersion());

				Messages.UserAccountMessage.Instance.ieDeviceModelInformation.Present = true;
				Messages.UserAccountMessage.Instance.ieDeviceModelInformation.m_sModel = new Ng.Messaging.CStringField(string.Format("{0} {1}", vccb._iMisc.GetDeviceManufacturer(), vccb._iMisc.GetDeviceModel()));
				
				string sAppLanguage, sDeviceLanguage;
				Messages.UserAccountMessage.Language.ELanguageType ELanguageType;
				vccb._iMisc.GetLanguages(out ELanguageType, out sAppLanguage, out sDeviceLanguage);
				Messages.UserAccountMessage.Instance.ieLanguage.Present = true;
				Messages.UserAccountMessage.Instance.ieLanguage.m_eLanguageType.Value = ELanguageType;
				Messages.UserAccountMessage.Instance.ieLanguage.m_sAppLanguage.Value = sAppLanguage;
				Messages.UserAccountMessage.Instance.ieLanguage.m_sDeviceLanguage.Value = sDeviceLanguage;
				vccb.connection.Send(Messages.UserAccountMessage.Instance);
			}
		}

		/// <summary>
		/// A keep-alive is an acknowledgement request on the connection-server message, not on the
		/// user-account message.
		/// </summary>
		private void SendKeepAliveMessage()
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				Messages.VoipClientAndConnectionServerMessage.Instance.Clear();
				Messages.VoipClientAndConnectionServerMessage.Instance.ieAckRequest.Present = true;

				vccb.connection.Send(Messages.VoipClientAndConnectionServerMessage.Instance);
			}
		}

		/// <summary>
		/// Joins two arrays with a single ':' byte between them: {1,2} and {3} give {1,2,58,3}.
		/// </summary>
		private byte[] Combine(byte[] a1, byte[] a2)
		{
			List<byte> l = new List<byte>();

			l.AddRange(a1);
			l.Add(58);  // ascii value of ':' (=0x3A)
			l.AddRange(a2);

			return l.ToArray();
		}

		/// <summary>
		/// 15 * 60 * 1000 = 900000 ms; the account passes itself as the timer client, so each
		/// expiry arrives in ITimers.Expired.
		/// </summary>
		private void StartKeepAliveTimer()
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				global::cynotor.ng.timersv2.Start( 15 * 60 * 1000 , true , this , null , out _SystemReferenceKeepAliveTimer );  // every 15 minuts...
			}
		}

		/// <summary>
		/// The handle is null if the timer was never started, for example when a sign-in is
		/// cancelled before it succeeds.
		/// </summary>
		private void StopKeepAliveTimer()
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				if (_SystemReferenceKeepAliveTimer != null)
					global::cynotor.ng.timersv2.Cancel( ref _SystemReferenceKeepAliveTimer );
			}
		}

		/// <summary>
		/// Keeps the given dictionaries themselves, so later changes the caller makes to them show
		/// in getClientSetting.
		/// </summary>
		internal void SaveClientServerSettings(Dictionary<string, string> stringDic, Dictionary<string, int> integerDic, Dictionary<string, bool> boolDic)
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				 _stringSettingsDic = stringDic;
				_integerSettingsDic = integerDic;
				_boolSettingsDic = boolDic;
			}
		}

		/// <summary>
		/// The setter raises SupportedFeaturesChanged on every assignment, even when the flags do
		/// not change.
		/// </summary>
		public SupportedFeaturesReadonly SupportedFeatures
		{
			get { return _SupportedFeatures; }
			private set
			{
				_SupportedFeatures = value;
				SupportedFeaturesChanged?.Invoke(this, new SupportedFeaturesEventArgs(value.VoipCall, value.LocalAccess, value.Phone2Phone, value.SMS, value.CallerId));
			}
		}

		/// <summary>
		/// Wraps a label list for LabelInfoEventHandler; the field holds the list object passed to
		/// the constructor.
		/// </summary>
		public class LabelInfoEventArgs : EventArgs
		{
			public Labels.LabelList lstLabels;

			public LabelInfoEventArgs(Labels.LabelList lst)
			{
				lstLabels = lst;
			}
		}

		public delegate void LabelInfoEventHandler(object sender, LabelInfoEventArgs e);

		/// <summary>
		/// A missing key returns false with the default out value (null, 0 or false in the three
		/// overloads); a null key makes TryGetValue throw ArgumentNullException.
		/// </summary>
		public bool getClientSetting(string sKey, out string sValue)
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				return _stringSettingsDic.TryGetValue(sKey, out sValue);
			}
		}

		public bool getClientSetting(string sKey, out int iValue)
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				return _integerSettingsDic.TryGetValue(sKey, out iValue);
			}
		}

		public bool getClientSetting(string sKey, out bool bValue)
		{
			using (Ng.LogTrace.CLogTrace.FunctionEntry(CLogLevel.Info))
			{
				return _boolSettingsDic.TryGetValue(sKey, out bValue);
			}
		}
	}
}
