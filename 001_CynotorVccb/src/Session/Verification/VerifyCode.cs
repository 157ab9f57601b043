/*
 * Sends a verification code entered for a phone number to the server and reports through an
 * IVerifyCode callback whether the server accepted it. Start, through the current State object,
 * subscribes to account and connection events, sends a VerifyOtherByCodeRequest with the number in
 * slot 0 and the code in its own element, and moves to StateVerifyingCode. A
 * ClientPhoneNrVerificationResult, a sign-out or Cancel then ends the request: the callback is
 * cleared, the handlers are removed and the state returns to StateNull. On success, the account's
 * SetVerified is called for that number before the callback hears of it.
 */
namespace Cynotor.Vccb.Session.Verification
{
	using System;
	using Account = Cynotor.Vccb.Account;
	using log_trace = Cynotor.Ng.LogTrace;

	public class VerifyCode
	{
		/// <summary>
		/// Holds the state from the latest StateChanged event received while the handlers are
		/// attached; Start checks it against SignedIn.
		/// </summary>
		private CAccount.StateChangedEventArgs.StateEnum AccountState;
		private IVerifyCode _IVerifyCode;
		private Connection _Connection;
		private CAccount _Account;
		private State _State = StateNull.Instance;

		public VerifyCode(Connection connection, CAccount account, Account.Profile.PhoneNrInfo phonenrinfo)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCode))
			{
				_Connection = connection;
				_Account = account;
				_PhoneNrInfo = phonenrinfo;
			}
		}

		/// <summary>
		/// The number being verified. The constructor sets it, and both the request and SetVerified
		/// on success use it.
		/// </summary>
		public Account.Profile.PhoneNrInfo _PhoneNrInfo { get; private set; }


		public bool Start(string code, IVerifyCode iverifycode)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCode))
			{
				// Returns false, sending nothing, when the account is not signed in.
				return _State.Start(this, _PhoneNrInfo, code, iverifycode);
			}
		}
		public void Cancel()
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCode))
			{
				// Only StateVerifyingCode overrides Cancel; in StateNull the base version throws
				// NotImplementedException.
				_State.Cancel(this);
			}
		}

		private State state
		{
			get { return _State; }
			set
			{
				global::cynotor.ng.logtrace.TraceFunctionParameter(log_trace.ClassScopeIndex.VerifyCode, "Old state", _State);
				global::cynotor.ng.logtrace.TraceFunctionParameter(log_trace.ClassScopeIndex.VerifyCode, "New state", value);
				// Same-state transitions throw, so each state change must move between StateNull
				// and StateVerifyingCode.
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
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCode))
			{
				AccountState = e.NewState;
				// Only the Null account state is treated as a sign-out; other states just update
				// AccountState.
				if (e.NewState == CAccount.StateChangedEventArgs.StateEnum.Null)
				{
					_State.SignedOut(this);
				}
			}
		}

		private void _Connection_Message(object sender, MessageEventArgs e)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCode))
			{
				if (e.UserAccountMessage == null)
				{
					return; ;
				}

				if (e.UserAccountMessage.ieMessageType.Present == false)
				{
					return;
				}

				// Only ClientPhoneNrVerificationResult is handled and other types are ignored. A
				// RequestCode subscribed to the same connection handles this type too.
				switch (e.UserAccountMessage.ieMessageType.m_eMessageType.Value)
				{
					case Messages.UserAccountMessage.EMessageType.ClientPhoneNrVerificationResult:
						// A result element is required; without one the handler throws from inside
						// the connection's event.
						if (e.UserAccountMessage.ieResult.Present != true)
						{
							throw new Exception("Result is not present");
						}
						if (e.UserAccountMessage.ieResult.m_bSuccess == true)
						{
							_State.VerifyCodeSuccess(this);
						}
						else
						{
							// A false result is turned into text by Convert before it reaches the
							// state.
							_State.VerifyCodeFailed(this, Convert(e.UserAccountMessage.ieResult.m_eError));
						}
						break;
				}
			}
		}

		private void AddEventHandlers()
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCode))
			{
				_Account.StateChanged += account_StateChanged;
				_Connection.MessageEvent += _Connection_Message;
			}
		}
		private void RemoveEventHandlers()
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCode))
			{
				_Account.StateChanged -= account_StateChanged;
				_Connection.MessageEvent -= _Connection_Message;
			}
		}

		private void SendVerifyCode(string phonenr, Account.Profile.PhoneNrInfo.EPhoneNrType phonenrtype, string code)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCode))
			{
				// The shared message instance is cleared first so nothing left from another
				// request goes out with this one.
				Messages.UserAccountMessage.Instance.Clear();
				Messages.UserAccountMessage.Instance.ieMessageType.Present = true;
				Messages.UserAccountMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.UserAccountMessage.EMessageType.VerifyOtherByCodeRequest;

				Messages.UserAccountMessage.Instance.iePhoneNrs[0]!.m_sPhoneNr = phonenr;
				Messages.UserAccountMessage.Instance.iePhoneNrs[0]!.m_ePhoneNrType = phonenrtype.Convert();

				// The code gets its own element, marked present just as the message type is.
				Messages.UserAccountMessage.Instance.ieVerificationCode.Present = true;
				Messages.UserAccountMessage.Instance.ieVerificationCode.m_sVerificationCode = code;

				_Connection.Send(Messages.UserAccountMessage.Instance);
			}
		}

		private string Convert(Messages.UserAccountMessage.EError error)
		{
			// Only InvalidVerificationCode has its own text; any other error gives the generic
			// message.
			if (error == Messages.UserAccountMessage.EError.InvalidVerificationCode)
			{
				return "verification code incorrect";

			}
			return "an unknown error occurred";
		}

		private abstract class State
		{
			internal virtual bool Start(VerifyCode context, Account.Profile.PhoneNrInfo phonenrinfo, string code, IVerifyCode iverifycode) { throw new NotImplementedException(); }
			internal virtual void Cancel(VerifyCode context) { throw new NotImplementedException(); }
			internal virtual void SignedOut(VerifyCode context) { throw new NotImplementedException(); }
			internal virtual void VerifyCodeSuccess(VerifyCode context) { throw new NotImplementedException(); }
			internal virtual void VerifyCodeFailed(VerifyCode context, string error) { throw new NotImplementedException(); }
		}

		private class StateNull : State
		{
			private static StateNull _instance = new StateNull();
			internal static StateNull Instance { get { return _instance; } }

			internal override bool Start(VerifyCode context, Account.Profile.PhoneNrInfo phonenrinfo, string code, IVerifyCode iverifycode)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCodeStateNull))
				{
					// Handlers are attached first so AccountState can be updated. They are removed
					// again when the account is not signed in.
					context.AddEventHandlers();
					if (context.AccountState == CAccount.StateChangedEventArgs.StateEnum.SignedIn)
					{
						context._IVerifyCode = iverifycode;
						context.SendVerifyCode(phonenrinfo.PhoneNr, phonenrinfo.PhoneNrType, code);
						context.state = StateVerifyingCode.Instance;
						return true;
					}
					context.RemoveEventHandlers();
					return false;
				}
			}

			/// <summary>
			/// A sign-out while idle is ignored.
			/// </summary>
			internal override void SignedOut(VerifyCode context)
			{
			}
		}

		private class StateVerifyingCode : State
		{

			private static StateVerifyingCode _instance = new StateVerifyingCode();
			internal static StateVerifyingCode Instance { get { return _instance; } }

			internal override void SignedOut(VerifyCode context)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCodeStateVerifyingCode))
				{
					// A sign-out during verification is reported to the caller as "connection
					// lost".
					context._IVerifyCode.Failed("connection lost");
					context._IVerifyCode = null;
					context.RemoveEventHandlers();
					context.state = StateNull.Instance;
				}
			}

			internal override void VerifyCodeSuccess(VerifyCode context)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCodeStateVerifyingCode))
				{
					// SetVerified runs with the stored number before Success is called.
					context._Account.SetVerified(context._PhoneNrInfo.PhoneNr);
					context._IVerifyCode.Success();
					// Each ending path clears the callback, removes the handlers and restores
					// StateNull, so the instance can be started again.
					context._IVerifyCode = null;
					context.RemoveEventHandlers();
					context.state = StateNull.Instance;
				}
			}
			
			internal override void VerifyCodeFailed(VerifyCode context, string error)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCodeStateVerifyingCode))
				{
					context._IVerifyCode.Failed(error);
					context._IVerifyCode = null;
					context.RemoveEventHandlers();
					context.state = StateNull.Instance;
				}
			}

			internal override void Cancel(VerifyCode context)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.VerifyCodeStateVerifyingCode))
				{
					// Cancel clears the callback without calling Failed, so the caller gets no
					// result for this request.
					context._IVerifyCode = null;
					context.RemoveEventHandlers();
					context.state = StateNull.Instance;
				}
			}
		}
		
		/// <summary>
		/// Implemented by the caller of Start. One of its methods is called once when an accepted
		/// request ends by a reply or a sign-out, and neither is called after Cancel.
		/// </summary>
		public interface IVerifyCode
		{
			void Success();
			void Failed(string error);
		}
	}
}
