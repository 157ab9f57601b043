/*
 * Asks the server to verify a phone number by calling it, and passes progress and the outcome to
 * an IRequestCode callback. The constructor fixes the number. Start, through the current State
 * object, subscribes to account and connection events, sends a VerifyOtherByCallRequest built in
 * the shared UserAccountMessage instance, and moves to StateRequestingCode. In that state,
 * RequestCodeProgress messages reach the callback as Progress without a state change. A
 * ClientPhoneNrVerificationResult, a sign-out or Cancel ends the request: the callback is dropped,
 * the handlers are removed and the state returns to StateNull. Any call a state does not override
 * throws NotImplementedException.
 */
namespace Cynotor.Vccb.Session.Verification
{
	using System;
	using Account = Cynotor.Vccb.Account;
	using log_trace = Cynotor.Ng.LogTrace;

	public class RequestCode
	{
		/// <summary>
		/// Holds the state from the latest StateChanged event received while the handlers are
		/// attached; Start checks it against SignedIn.
		/// </summary>
		private CAccount.StateChangedEventArgs.StateEnum AccountState;
		private IRequestCode _IRequestCode;
		private Connection _Connection;
		private CAccount _Account;
		/// <summary>
		/// Current state. The singleton states keep no data, so the callback and the account state
		/// live on this class.
		/// </summary>
		private State _State = StateNull.Instance;

		// NOTE! In words: 'request the code'
		public RequestCode(Connection connection, CAccount account, Account.Profile.PhoneNrInfo phonenrinfo)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCode))
			{
				_Connection = connection;
				_Account = account;
				_PhoneNrInfo = phonenrinfo;
			}
		}

		/// <summary>
		/// The number to verify. It is set once by the constructor and read by Start.
		/// </summary>
		public Account.Profile.PhoneNrInfo _PhoneNrInfo { get; private set; }


		public bool Start(IRequestCode irequestcode)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCode))
			{
				// Returns false, sending nothing, when the account is not signed in.
				return _State.Start(this, _PhoneNrInfo, irequestcode);
			}
		}
		public void Cancel()
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCode))
			{
				// Before Start, or after the request has ended, the state is StateNull. Its Cancel
				// is the base one, which throws NotImplementedException.
				_State.Cancel(this);
			}
		}
		private State state
		{
			get { return _State; }
			set
			{
				global::cynotor.ng.logtrace.TraceFunctionParameter(log_trace.ClassScopeIndex.RequestCode, "Old state", _State);
				global::cynotor.ng.logtrace.TraceFunctionParameter(log_trace.ClassScopeIndex.RequestCode, "New state", value);
				// A transition to the current state throws. This is why RequestCodeProgress leaves
				// the state alone instead of setting StateRequestingCode again.
				if (_State != value)
				{
					_State = value;
				}
				else
				{
					throw new Exception("Huh, a statechange without a change...");
				}
			}
		}

		private void account_StateChanged(object sender, CAccount.StateChangedEventArgs e)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCode))
			{
				AccountState = e.NewState;
				// Only the Null account state is treated as a sign-out.
				if (e.NewState == CAccount.StateChangedEventArgs.StateEnum.Null)
				{
					_State.SignedOut(this);
				}
			}
		}

		private void _Connection_Message(object sender, MessageEventArgs e)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCode))
			{
				if (e.UserAccountMessage == null)
				{
					return; ;
				}

				if (e.UserAccountMessage.ieMessageType.Present == false)
				{
					return;
				}

				switch (e.UserAccountMessage.ieMessageType.m_eMessageType.Value)
				{
					case Messages.UserAccountMessage.EMessageType.RequestCodeProgress:
						// Both handled message types must carry a result element; otherwise the
						// handler throws from inside the connection's event.
						if (e.UserAccountMessage.ieResult.Present != true)
						{
							throw new Exception("Result is not present");
						}
						_State.RequestCodeProgress(this);
						break;
					case Messages.UserAccountMessage.EMessageType.ClientPhoneNrVerificationResult:
						if (e.UserAccountMessage.ieResult.Present != true)
						{
							throw new Exception("Result is not present");
						}
						// A false result is turned into text by Convert; for example, NumberBusy
						// becomes "the number was busy".
						if (e.UserAccountMessage.ieResult.m_bSuccess == true)
						{
							_State.RequestCodeSuccess(this);
						}
						else
						{
							_State.RequestCodeFailed(this, Convert(e.UserAccountMessage.ieResult.m_eError));
						}
						break;
				}
			}
		}

		private void AddEventHandlers()
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCode))
			{
				_Account.StateChanged += account_StateChanged;
				_Connection.MessageEvent += _Connection_Message;
			}
		}
		private void RemoveEventHandlers()
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCode))
			{
				_Account.StateChanged -= account_StateChanged;
				_Connection.MessageEvent -= _Connection_Message;
			}
		}

		private void SendVerifyRequest(string phonenr, Account.Profile.PhoneNrInfo.EPhoneNrType phonenrtype)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCode))
			{
				// The shared message instance is cleared first so nothing left from a previous
				// request goes out with this one.
				Messages.UserAccountMessage.Instance.Clear();
				Messages.UserAccountMessage.Instance.ieMessageType.Present = true;
				Messages.UserAccountMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.UserAccountMessage.EMessageType.VerifyOtherByCallRequest;

				// Only slot 0 is used; the number and its converted type go there.
				Messages.UserAccountMessage.Instance.iePhoneNrs[0]!.m_sPhoneNr = phonenr;
				Messages.UserAccountMessage.Instance.iePhoneNrs[0]!.m_ePhoneNrType = phonenrtype.Convert();

				_Connection.Send(Messages.UserAccountMessage.Instance);
			}
		}

		private string Convert(Messages.UserAccountMessage.EError error)
		{
			// Any error code without a case here falls through to the generic text.
			switch (error)
			{
				case Messages.UserAccountMessage.EError.DialingFailed:
					return "dialing failed";
				case Messages.UserAccountMessage.EError.NoAnswer:
					return "no answer";
				case Messages.UserAccountMessage.EError.NumberBusy:
					return "the number was busy";
				case Messages.UserAccountMessage.EError.TooManyAttempts:
					return "too many attempts";
				case Messages.UserAccountMessage.EError.NumberNonexistant:
					return "invalid telephone number";
				case Messages.UserAccountMessage.EError.SMSSendingFailed:
					return "sending SMS failed";
				case Messages.UserAccountMessage.EError.UserCancelled:
					return "you hung up prematurely";
				default:
					return "an unknown error occurred";
			}
		}

		private abstract class State
		{
			/// <summary>
			/// By default, every event throws NotImplementedException; each state overrides only
			/// the events it accepts.
			/// </summary>
			internal virtual bool Start(RequestCode context, Account.Profile.PhoneNrInfo phonenrinfo, IRequestCode irequestcode) { throw new NotImplementedException(); }
			internal virtual void Cancel(RequestCode context) { throw new NotImplementedException(); }
			internal virtual void SignedOut(RequestCode context) { throw new NotImplementedException(); }
			internal virtual void RequestCodeProgress(RequestCode context) { throw new NotImplementedException(); }
			internal virtual void RequestCodeSuccess(RequestCode context) { throw new NotImplementedException(); }
			internal virtual void RequestCodeFailed(RequestCode context, string error) { throw new NotImplementedException(); }
		}

		private class StateNull : State
		{
			private static StateNull _instance = new StateNull();
			internal static StateNull Instance { get { return _instance; } }

			internal override bool Start(RequestCode context, Account.Profile.PhoneNrInfo phonenrinfo, IRequestCode irequestcode)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCodeStateNull))
				{
					// Subscribing first lets AccountState track changes. If the account is not
					// signed in, the handlers are removed and false is returned without sending
					// anything.
					context.AddEventHandlers();
					if (context.AccountState == CAccount.StateChangedEventArgs.StateEnum.SignedIn)
					{
						context._IRequestCode = irequestcode;
						context.SendVerifyRequest(phonenrinfo.PhoneNr, phonenrinfo.PhoneNrType);
						context.state = StateRequestingCode.Instance;
						return true;
					}
					context.RemoveEventHandlers();
					return false;
				}
			}

			/// <summary>
			/// A sign-out while idle needs no action.
			/// </summary>
			internal override void SignedOut(RequestCode context)
			{
			}
		}

		private class StateRequestingCode : State
		{
			private static StateRequestingCode _instance = new StateRequestingCode();
			internal static StateRequestingCode Instance { get { return _instance; } }

			internal override void SignedOut(RequestCode context)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCodeStateRequestingCode))
				{
					using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCodeStateInRequestingCode))
					{
						// A sign-out during the request reaches the caller as the failure text
						// "connection lost".
						context._IRequestCode.Failed("connection lost");
						context._IRequestCode = null;
						context.RemoveEventHandlers();
						context.state = StateNull.Instance;
					}
				}
			}

			internal override void RequestCodeProgress(RequestCode context)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCodeStateRequestingCode))
				{
					// Progress may arrive any number of times; the state and the callback stay as
					// they are.
					context._IRequestCode.Progress();
				}
			}

			internal override void RequestCodeSuccess(RequestCode context)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCodeStateRequestingCode))
				{
					// Success and failure end with the same cleanup: the callback is cleared, the
					// handlers are removed and StateNull is restored, so Start can be called
					// again.
					context._IRequestCode.Success();
					context._IRequestCode = null;
					context.RemoveEventHandlers();
					context.state = StateNull.Instance;
				}
			}

			internal override void RequestCodeFailed(RequestCode context, string error)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCodeStateRequestingCode))
				{
					context._IRequestCode.Failed(error);
					context._IRequestCode = null;
					context.RemoveEventHandlers();
					context.state = StateNull.Instance;
				}
			}

			internal override void Cancel(RequestCode context)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.RequestCodeStateRequestingCode))
				{
					// Cancel drops the callback without calling Failed, so the caller hears
					// nothing more about this request.
					context._IRequestCode = null;
					context.RemoveEventHandlers();
					context.state = StateNull.Instance;
				}
			}
		}

		/// <summary>
		/// Implemented by the caller of Start. Progress may come several times before one Success
		/// or Failed, and nothing comes after Cancel.
		/// </summary>
		public interface IRequestCode
		{
			void Progress();
			void Success();
			void Failed(string error);
		}
	}
}
