/*
 * Stores a list of phone numbers on the server for a signed-in account and reports the outcome
 * through an ISetPhoneNumbers callback. Start hands the call to the current State object. In
 * StateNull that object subscribes to account and connection events, sends one SetPhoneNrsRequest
 * built in the shared UserAccountMessage instance, and moves to StateSendingRequest. From there
 * the connection's reply or a sign-out ends the request: the callback is called once, dropped, the
 * handlers are removed and the state returns to StateNull. A second Start while in
 * StateSendingRequest reaches the base State.Start, which throws NotImplementedException.
 */
namespace Cynotor.Vccb.Session.Profile
{
	using System;
	using System.Collections.Generic;
	using Account = Cynotor.Vccb.Account;
	using log_trace = Cynotor.Ng.LogTrace;

	public class SetPhoneNumbers
	{
		/// <summary>
		/// Last account state seen through StateChanged. It is only updated while the handlers are
		/// attached, and Start compares it with SignedIn right after attaching them.
		/// </summary>
		private CAccount.StateChangedEventArgs.StateEnum AccountState;
		private Connection _Connection;
		private CAccount _Account;
		private ISetPhoneNumbers _iSetPhoneNumbers;
		/// <summary>
		/// Current state object. The state instances are shared singletons, so all per-request data
		/// (callback, account state) lives on this class, not in them.
		/// </summary>
		private State _State = StateNull.Instance;

		public SetPhoneNumbers(Connection connection, CAccount account)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbers))
			{
				_Connection = connection;
				_Account = account;
			}
		}

		public bool Start(Account.Profile.PhonenumberList phonenumberlist, ISetPhoneNumbers iSetPhoneNumbers)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbers))
			{
				// Returns false when the account is not signed in; in that case no request is sent
				// and no handlers stay attached.
				return _State.Start(this, phonenumberlist, iSetPhoneNumbers);
			}
		}

		private State state
		{
			get { return _State; }
			set
			{
				global::cynotor.ng.logtrace.TraceFunctionParameter(log_trace.ClassScopeIndex.SetPhoneNumbers, "Old state", _State);
				global::cynotor.ng.logtrace.TraceFunctionParameter(log_trace.ClassScopeIndex.SetPhoneNumbers, "New state", value);
				// Setting the same state again throws, so every transition must go to a different
				// state. For example, StateSendingRequest to StateNull is accepted, but StateNull
				// to StateNull throws.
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

		private void _Account_StateChanged(object sender, CAccount.StateChangedEventArgs e)
		{
			AccountState = e.NewState;
			// Only the Null account state counts as a sign-out; any other change just updates
			// AccountState.
			if (e.NewState == CAccount.StateChangedEventArgs.StateEnum.Null)
			{
				_State.SignedOut(this);
			}
		}

		private void _Connection_Message(object sender, MessageEventArgs e)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbers))
			{
				if (e.UserAccountMessage == null)
				{
					return; ;
				}

				// Messages without a message type are ignored, as are types other than
				// SetPhoneNrsRequest below.
				if (e.UserAccountMessage.ieMessageType.Present == false)
				{
					return;
				}

				switch (e.UserAccountMessage.ieMessageType.m_eMessageType.Value)
				{
					case Messages.UserAccountMessage.EMessageType.SetPhoneNrsRequest:
						// A reply with no result element is treated as success; only an explicit
						// false result leads to StorageFailed.
						if (e.UserAccountMessage.ieResult.Present == true)
						{
							if (e.UserAccountMessage.ieResult.m_bSuccess == true)
							{
								_State.StorageSuccess(this, e.UserAccountMessage.iePhoneNrInfo);
							}
							else
							{
								// The numeric error value is put into the text; for example, an
								// error value of 7 gives "Unable to store the number (error 7)".
								_State.StorageFailed(this, string.Format("Unable to store the number (error {0})", (int)e.UserAccountMessage.ieResult.m_eError.Value));
							}
						}
						else
						{
							_State.StorageSuccess(this, e.UserAccountMessage.iePhoneNrInfo);
						}
						break;
				}
			}
		}

		private void AddEventHandlers()
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbers))
			{
				_Account.StateChanged += _Account_StateChanged;
				_Connection.MessageEvent += _Connection_Message;
			}
		}
		private void RemoveEventHandlers()
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbers))
			{
				_Account.StateChanged -= _Account_StateChanged;
				_Connection.MessageEvent -= _Connection_Message;
			}
		}

		private void SendSetPhoneNumbersRequest(List<Account.Profile.PhoneNrInfo> phonenrs)
		{
			using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbers))
			{
				int phoneNrsCounter = 0;
				// The message object is one shared instance that every request builder in these
				// classes fills. It is cleared first so no field from an earlier request goes out
				// with this one.
				Messages.UserAccountMessage.Instance.Clear();
				Messages.UserAccountMessage.Instance.ieMessageType.Present = true;
				Messages.UserAccountMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.UserAccountMessage.EMessageType.SetPhoneNrsRequest;

				// Numbers fill the message slots from index 0 in list order.
				foreach (Account.Profile.PhoneNrInfo phonenr in phonenrs)
				{
					Messages.UserAccountMessage.Instance.iePhoneNrs[phoneNrsCounter]!.m_sPhoneNr = phonenr.PhoneNr;
					Messages.UserAccountMessage.Instance.iePhoneNrs[phoneNrsCounter]!.m_ePhoneNrType = phonenr.PhoneNrType.Convert();
					phoneNrsCounter++;
				}
				// Slots after the last number, up to index 4, are blanked. With two numbers, slots
				// 2, 3 and 4 get an empty number and the default type.
				for (int i = phoneNrsCounter; i < 5; i++)
				{
					Messages.UserAccountMessage.Instance.iePhoneNrs[i]!.m_sPhoneNr = "";
					Messages.UserAccountMessage.Instance.iePhoneNrs[i]!.m_ePhoneNrType = default(Messages.UserAccountMessage.VoipClientContact.EPhoneNrType);
				}

				_Connection.Send(Messages.UserAccountMessage.Instance);
			}
		}

		private abstract class State
		{
			/// <summary>
			/// Each event a state does not override throws NotImplementedException, so an event
			/// arriving in a state that does not expect it surfaces as an exception.
			/// </summary>
			internal virtual bool Start(SetPhoneNumbers context, Account.Profile.PhonenumberList phonenumberlist, ISetPhoneNumbers iSetPhoneNumbers) { throw new NotImplementedException(); }
			internal virtual void StorageSuccess(SetPhoneNumbers context, Account.Profile.PhonenumberList phonenumberlist) { throw new NotImplementedException(); }
			internal virtual void StorageFailed(SetPhoneNumbers context, string Error) { throw new NotImplementedException(); }
			internal virtual void SignedOut(SetPhoneNumbers context) { throw new NotImplementedException(); }
		}

		private class StateNull : State
		{
			private static StateNull _instance = new StateNull();
			internal static StateNull Instance { get { return _instance; } }

			internal override bool Start(SetPhoneNumbers context, Account.Profile.PhonenumberList phonenumberlist, ISetPhoneNumbers iSetPhoneNumbers)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbersStateNull))
				{
					// Handlers are attached before the sign-in check so AccountState can be
					// updated. If the account is not signed in they are removed again and false is
					// returned.
					context.AddEventHandlers();
					if (context.AccountState == CAccount.StateChangedEventArgs.StateEnum.SignedIn)
					{
						context._iSetPhoneNumbers = iSetPhoneNumbers;
						context.SendSetPhoneNumbersRequest(phonenumberlist);
						context.state = StateSendingRequest.Instance;
						return true;
					}
					else
					{
						context.RemoveEventHandlers();
						return false;
					}
				}
			}

			/// <summary>
			/// A sign-out while idle needs no action.
			/// </summary>
			internal override void SignedOut(SetPhoneNumbers context)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbersStateNull))
				{
				}
			}
		}

		private class StateSendingRequest : State
		{
			private static StateSendingRequest _instance = new StateSendingRequest();
			internal static StateSendingRequest Instance { get { return _instance; } }

			internal override void StorageFailed(SetPhoneNumbers context, string Error)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbersStateSendingRequest))
				{
					context._iSetPhoneNumbers.Failed(Error);
					context._iSetPhoneNumbers = null;
					context.RemoveEventHandlers();
					context.state = StateNull.Instance;
				}
			}
			internal override void StorageSuccess(SetPhoneNumbers context, Account.Profile.PhonenumberList phonenumberlist)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbersStateSendingRequest))
				{
					if (phonenumberlist.Count >= 0)
					{
						// The list from the reply replaces the account's numbers before Success is
						// called.
						context._Account.PhoneNrs = phonenumberlist;
						context._iSetPhoneNumbers.Success(phonenumberlist);
					}
					else
					{
						context._iSetPhoneNumbers.Failed("The number could not be added, did you forget the international access code?");
					}
					// Every ending path clears the callback, removes the handlers and returns to
					// StateNull, so the same instance can be started again.
					context._iSetPhoneNumbers = null;
					context.RemoveEventHandlers();
					context.state = StateNull.Instance;
				}
			}

			internal override void SignedOut(SetPhoneNumbers context)
			{
				using (log_trace.CLogTrace.FunctionEntry(log_trace.ClassScopeIndex.SetPhoneNumbersStateSendingRequest))
				{
					// A sign-out during storage reaches the caller as a failure with this text.
					context._iSetPhoneNumbers.Failed("You where signed out while storing the numbers, please sign in again");
					context._iSetPhoneNumbers = null;
					context.RemoveEventHandlers();
					context.state = StateNull.Instance;
				}
			}
		}

		/// <summary>
		/// Implemented by the caller of Start. One of its methods is called once when an accepted
		/// request ends, either by a reply or by a sign-out.
		/// </summary>
		public interface ISetPhoneNumbers
		{
			void Success(Account.Profile.PhonenumberList phonenumberlist);
			void Failed(string Error);
		}

	}
}
