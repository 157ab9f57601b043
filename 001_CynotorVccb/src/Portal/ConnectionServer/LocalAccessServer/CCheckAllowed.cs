/*
 * Asks the local access server whether a phone number may use local access in a given country, and
 * reports a yes/no to an ICheckAllowed client. Start fills the shared LocalAccessMessage.Instance
 * with the number and ISO country and opens the session. The client is bound only if that
 * succeeds. IStopped answers false only when the reply has a successful result and an explicit
 * not-allowed flag. Failures and missing elements all default to true, and the client reference is
 * dropped after the single answer.
 */
using Cynotor.Ng.LogTrace;
using static Cynotor.Ng.Misc.NumberPlan;
using Cynotor.Ng.Messaging;

namespace Cynotor.Vccb.Portal.ConnectionServer.LocalAccessServer
{
	public class CCheckAllowed : ILocalAccessServer
	{
		/// <summary>
		/// Set only after a successful start and cleared after the one IResult call.
		/// </summary>
		private ICheckAllowed _Interface;


		#region Public methods.

		/// <summary>
		/// This function makes a CCheckAllowed object ready for handling. 
		/// </summary>
		/// <param name="interFace">Interface object.</param>
		/// <param name="clientReference">Reference.</param>
		/// <param name="systemReference">Reference.</param>
		/// <param name="phonenumber">Phonenumber to check.</param>
		/// <param name="isocountry">Country.</param>
		/// <returns>True if no problem occurend, else false.</returns>
		public static bool Start( ICheckAllowed interFace, object clientReference, out object systemReference, string phonenumber, ECountry isocountry)
		{
			using(CLogTrace.FunctionEntry())
			{
				systemReference = null;

				CCheckAllowed ccCheckAllowed = new CCheckAllowed();

				// The shared message is cleared so elements from an earlier request are not sent
				// with this check.
				Messages.LocalAccessMessage.Instance.Clear();
				Messages.LocalAccessMessage.Instance.ieMessageType.Present = true;
				Messages.LocalAccessMessage.Instance.ieMessageType.m_eMessageType = Messages.LocalAccessMessage.MessageType.EMessageType.LOCALACCESS_MODULE_CHECK_ALLOWED;

				Messages.LocalAccessMessage.Instance.iePhoneNumber.Present = true;
				Messages.LocalAccessMessage.Instance.iePhoneNumber.Value = phonenumber;

				Messages.LocalAccessMessage.Instance.ieIsoCountryCode.Present = true;
				Messages.LocalAccessMessage.Instance.ieIsoCountryCode.Value = isocountry;

				// On false the caller gets false and no interface is bound.
				if (CLocalAccessServer.Start(ccCheckAllowed, clientReference, out systemReference, Messages.LocalAccessMessage.Instance))
				{
					ccCheckAllowed._Interface = interFace;
					return(true);
				}
				else
				{
					return(false);
				}
			}
		}


		/// <summary>
		/// Cancels a local access check.
		/// </summary>
		/// <param name="systemReference">The session which will stop.</param>
		public static void Cancel(object systemReference)
		{
			using(CLogTrace.FunctionEntry())
			{
				CLocalAccessServer.Cancel(systemReference);
			}
		}

		#endregion Public methods.


		#region Implements ILocalAccessServer.

		void ILocalAccessServer.IFailed(object systemReference, object clientReference, string description)
		{
			using(CLogTrace.FunctionEntry())
			{
				// A session failure is reported as allowed, matching the default used when the
				// reply lacks a result.
				_Interface.IResult(true);
				_Interface = null;
			}
		}


		void ILocalAccessServer.IMessage(object systemReference, object clientReference, Messages.LocalAccessMessage message)
		{
			using(CLogTrace.FunctionEntry())
			{}
		}


		void ILocalAccessServer.IStopped(object systemReference, object clientReference, Messages.LocalAccessMessage message)
		{
			using(CLogTrace.FunctionEntry())
			{
				// Example: result present with success set, and the allowed element present with
				// Allowed false, gives IResult(false). If the allowed element is absent, the
				// answer is true.
				if (message.ieResult.Present)
				{
					if (message.ieResult.Success)
					{
						if (message.ieLocalAccessAllowed.Present)
						{
							if (message.ieLocalAccessAllowed.Allowed)
							{
								_Interface.IResult(true);
							}
							else
							{
								_Interface.IResult(false);
							}
						}
						else
						{
							_Interface.IResult(true);
						}
					}
					else
					{
						// Use default.
						_Interface.IResult(true);
					}
				}
				else
				{
					// Use default.
					_Interface.IResult(true);
				}

				_Interface = null;
			}
		}

		#endregion Implements ILocalAccessServer.
	}
}
