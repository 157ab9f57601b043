using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer.VerificationServer
{
	/// <summary>
	/// Requests verification by narrator for a user and phone number, and maps the server reply
	/// onto INarrator.
	/// </summary>
	public class Narrator : IVerificationServer
	{
		private INarrator _Interface;

		/* Start interface function
			Function:	Send narrator request
			Parameters:	interFace:			I/F for handling result from verification server
						clientReference:	IncorrectData to be send back unchanged to client
						systemReference:	to be used for cancel. NULL on failure
						userName:			
						phoneNumber:		
						wxxProductNumber:	
			Returns:		true:	Starting of session succeeded
							false:	Starting of session failed
		*/
		public static bool Start(
			INarrator interFace,
			object clientReference,
			out object systemReference,
			string userName,
			string phoneNumber,
			int wxxProductNumber)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		// Create a Message
				// A fresh message is built per call, so nothing from an earlier request can carry
				// over and no Clear is needed.
				Messages.VerificationServerMessage Message = new Messages.VerificationServerMessage();
									
				Message.m_ieMessageType.Present = true;
				Message.m_ieMessageType.m_eType = Messages.VerificationServerMessage.MessageType.EMessageType.VERIFICATIONSERVER_MODULE_REQUEST_BY_NARRATOR;

				// Setting the ieUserName
				Message.m_ieUserName.Present = true;
				Message.m_ieUserName.m_sUsername = userName;

				// Setting of the Phonenumber
				Message.m_iePhoneNumber.Present = true;
				Message.m_iePhoneNumber.m_sNumber = phoneNumber;

				// Settingthe ieLabel
				Message.m_ieLabel.Present = true;
				// The product number travels in the label IE.
				Message.m_ieLabel.m_iLabel = wxxProductNumber;

				// Fill in the ieProcessVersion
				Message.m_ieProcessVersion.Present = true;
				Message.m_ieProcessVersion.m_eProcess = Messages.VerificationServerMessage.ProcessVersion.EProcess.VCCB;
				// In an unchecked context a negative version wraps, e.g. -1 becomes 4294967295.
				Message.m_ieProcessVersion.m_uiMajorVersion = (uint) vccb.ApplicationMajorVersion;
				Message.m_ieProcessVersion.m_uiMinorVersion = (uint) vccb.ApplicationMinorVersion;
				Message.m_ieProcessVersion.m_uiBuildVersion = (uint) vccb.ApplicationBuildNumber;

				// Setting the platform identifier.
				Message.m_iePlatform.Present = true;
				Message.m_iePlatform.m_ePlatform = vccb._iMisc.Platform;

				Narrator loNarrator = new Narrator();

				if (CVerificationServer.Start(loNarrator, clientReference, out  systemReference, Message))
				{	// Send Message ok
					// The handler is attached only when the session started. On false the caller
					// gets no callback from this object.
					loNarrator._Interface = interFace;
					return(true);
				}
				else
				{	// Send Message not ok
					return(false);
				}
			}
		}


		/* Cancel interface function
		   Function:	Cancel the verification session
		   Parameters:	systemReference:	IncorrectData given at session start and needed for cancel
		   Returns:		-
		*/
		public static void Cancel(object systemReference)  
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{
				using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
				{		// Cancel request
					CVerificationServer.Cancel(systemReference);
				}
			}
		}


		/// <summary>
		/// No server result exists here, so a zero result code is passed along with the transport's
		/// description.
		/// </summary>
		void IVerificationServer.IFailed(object systemReference, object clientReference, string description)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		_Interface.INarratorFailed(systemReference, clientReference, (Messages.VerificationServerMessage.Result.EResultCode)0, description);
			}
		}


		/// <summary>
		/// Intermediate messages are only logged and never reach the handler.
		/// </summary>
		void IVerificationServer.IMessage(object systemReference, object clientReference, Messages.VerificationServerMessage message)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		// Not expected here
				cynotor.ng.logtrace.Log("Unexpected message received");
			}
		}


		void IVerificationServer.ISuccess(object systemReference, object clientReference, Messages.VerificationServerMessage message)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		// Decode result from verification server
				// A reply without a result IE is reported as failed, with a zero result code and a
				// fixed description.
				if (message.m_ieResult.Present)
				{	// Resultcode found
					if (message.m_ieResult.m_bSuccess)
					{	// Business process done
						_Interface.INarratorSuccess(systemReference, clientReference);
					}
					else
					{	// Business process failed
						_Interface.INarratorFailed(systemReference, clientReference, message.m_ieResult.m_eResultCode.Value, message.m_ieResult.m_sDescription);
					}
				}
				else
				{	// No ieResult found
					_Interface.INarratorFailed(systemReference, clientReference, (Messages.VerificationServerMessage.Result.EResultCode)0, "Missing IE Result in VerificationServerMessage");
				}
			}
		}
	}
}
namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer.VerificationServer
{
	/// <summary>
	/// Requests an SMS for verification and maps the server reply onto ISms, including whether the
	/// number was rejected as not mobile.
	/// </summary>
	public class Sms : IVerificationServer
	{
		private ISms _Interface;
		
		/// <summary>
		/// The values are passed to ISms.ISmsFailed. Only eNotMobileNumber carries a specific
		/// cause; everything else is eUnspecified.
		/// </summary>
		public enum EError
		{	eUnspecified = 0,
			eNotMobileNumber = 1,
		}
		/* Start interface function
			Function:	Send Sms request
			Parameters:	interFace:			I/F for handling result from verification server
						clientReference:	IncorrectData to be send back unchanged to client
						systemReference:	to be used for cancel. NULL on failure.
						userName:			
						phoneNumber:		
						wxxProductNumber:	
			Returns:		true:	Starting of session succeeded
							false:	Starting of session failed
		*/
		public static bool Start(
			ISms interFace,
			object clientReference,
			out object systemReference,
			string userName,
			string phoneNumber,
			int wxxProductNumber)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		// Create a Message
				// A fresh message per call, so no Clear is needed and nothing carries over from a
				// previous request.
				Messages.VerificationServerMessage Message = new Messages.VerificationServerMessage();
									
				Message.m_ieMessageType.Present = true;
				Message.m_ieMessageType.m_eType = Messages.VerificationServerMessage.MessageType.EMessageType.VERIFICATIONSERVER_SEND_SMS;

				// Setting the ieUserName
				Message.m_ieUserName.Present = true;
				Message.m_ieUserName.m_sUsername = userName;

				// Setting of the Phonenumber
				Message.m_iePhoneNumber.Present = true;
				Message.m_iePhoneNumber.m_sNumber = phoneNumber;

				// Settingthe ieLabel
				Message.m_ieLabel.Present = true;
				Message.m_ieLabel.m_iLabel = wxxProductNumber;

				// Fill in the ieProcessVersion
				Message.m_ieProcessVersion.Present = true;
				Message.m_ieProcessVersion.m_eProcess = Messages.VerificationServerMessage.ProcessVersion.EProcess.VCCB;
				Message.m_ieProcessVersion.m_uiMajorVersion = (uint) vccb.ApplicationMajorVersion;
				Message.m_ieProcessVersion.m_uiMinorVersion = (uint) vccb.ApplicationMinorVersion;
                Message.m_ieProcessVersion.m_uiBuildVersion = (uint)vccb.ApplicationBuildNumber;

                // Setting the platform identifier.
                Message.m_iePlatform.Present = true;
                Message.m_iePlatform.m_ePlatform.Value = vccb._iMisc.Platform;

                Sms loSms = new Sms();

				if (CVerificationServer.Start(loSms, clientReference, out  systemReference, Message))
				{	// Send Message ok
					loSms._Interface = interFace;
					return(true);
				}
				else
				{	// Send Message not ok
					return(false);
				}
			}
		}


		/* Cancel interface function
		   Function:	Cancel the verification session
		   Parameters:	systemReference:	IncorrectData given at session start and needed for cancel
		   Returns:		-
		*/
		public static void Cancel(object systemReference)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{
				using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
				{		// Cancel request
					CVerificationServer.Cancel(systemReference);
				}
			}
		}


		void IVerificationServer.IFailed(object systemReference, object clientReference, string description)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		_Interface.ISmsFailed(systemReference, clientReference, Sms.EError.eUnspecified, (Messages.VerificationServerMessage.Result.EResultCode)0, description);
			}
		}


		void IVerificationServer.IMessage(object systemReference, object clientReference, Messages.VerificationServerMessage message)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		// Not expected here
				cynotor.ng.logtrace.Log("Unexpected message received");
			}
		}


		void IVerificationServer.ISuccess(object systemReference, object clientReference, Messages.VerificationServerMessage message)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		// Decode result from verification server
				if (message.m_ieResult.Present)
				{	// Resultcode found
					if (message.m_ieResult.m_bSuccess)
					{	// Business process done
						_Interface.ISmsSuccess(systemReference, clientReference);
					}
					else
					{	// Business process failed
						// Only NOT_MOBILE_NUMBER maps to a specific error. Both branches still
						// pass the server's result code and description.
						if (message.m_ieResult.m_eResult.Value == Messages.VerificationServerMessage.Result.EVerificationResult.NOT_MOBILE_NUMBER)
						{
							_Interface.ISmsFailed(systemReference, clientReference, EError.eNotMobileNumber, message.m_ieResult.m_eResultCode.Value, message.m_ieResult.m_sDescription);
						}
						else
						{
							
							_Interface.ISmsFailed(systemReference, clientReference, EError.eUnspecified, message.m_ieResult.m_eResultCode.Value, message.m_ieResult.m_sDescription);
						}
					}
				}
				else
				{	// No ieResult found
					// A reply without a result IE is reported as unspecified, with a zero result
					// code and a fixed description.
					_Interface.ISmsFailed(systemReference, clientReference, Sms.EError.eUnspecified, (Messages.VerificationServerMessage.Result.EResultCode)0, "Missing IE Result in VerificationServerMessage");
				}
			}
		}
	}
}
namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer.VerificationServer
{
	/// <summary>
	/// Sends a verification code for validation and maps the reply onto IValidateCode,
	/// distinguishing an invalid code from other failures.
	/// </summary>
	public class ValidateCode : IVerificationServer
	{
		private IValidateCode _Interface;
		
		/// <summary>
		/// Values passed to IValidateCode.IValidateCodeFailed. Only eInvalidCode carries a specific
		/// cause.
		/// </summary>
		public enum EError
		{
			eUnspecified = 0,
			eInvalidCode = 1,
		}
		/* Start interface function
			Function:	Send Validate_verification_code request
			Parameters:	interFace:			I/F for handling result from verification server
						clientReference:	IncorrectData to be send back unchanged to client
						systemReference:	to be used for cancel. NULL on failure.
						userName:			
						phoneNumber:		
						wxxProductNumber:	
			Returns:		true:	Starting of session succeeded
							false:	Starting of session failed
		*/
		public static bool Start(
			IValidateCode interFace,
			object clientReference,
			out object systemReference,
			string userName,
			string phoneNumber,
			int wxxProductNumber,
			string verificationCode)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		systemReference = null;
		 
				// Unlike Narrator and Sms, this fills the shared Instance. It is cleared first so
				// IEs from an earlier request are not sent again.
				ValidateCode yValidateCode = new ValidateCode();

				// Setting the Verification server message id
				Messages.VerificationServerMessage.Instance.Clear();
				Messages.VerificationServerMessage.Instance.m_ieMessageType.Present = true;
				Messages.VerificationServerMessage.Instance.m_ieMessageType.m_eType = Messages.VerificationServerMessage.MessageType.EMessageType.VERIFICATIONSERVER_VALIDATE_VERIFICATION_CODE;
				// Setting of the Phonenumber
				Messages.VerificationServerMessage.Instance.m_iePhoneNumber.Present = true;
				Messages.VerificationServerMessage.Instance.m_iePhoneNumber.m_sNumber = phoneNumber;
				// Fill in the verificationcode
				Messages.VerificationServerMessage.Instance.m_ieVerificationCode.Present = true;
				// The code the user entered, sent together with the same phone number that
				// received it.
				Messages.VerificationServerMessage.Instance.m_ieVerificationCode.m_sCode = verificationCode;
				// Setting the ieUserName
				Messages.VerificationServerMessage.Instance.m_ieUserName.Present = true;
				Messages.VerificationServerMessage.Instance.m_ieUserName.m_sUsername = userName;
				// Settingthe ieLabel
				Messages.VerificationServerMessage.Instance.m_ieLabel.Present = true;
				Messages.VerificationServerMessage.Instance.m_ieLabel.m_iLabel = wxxProductNumber;
				// Fill in the ieProcessVersion
				Messages.VerificationServerMessage.Instance.m_ieProcessVersion.Present = true;
				Messages.VerificationServerMessage.Instance.m_ieProcessVersion.m_eProcess = Messages.VerificationServerMessage.ProcessVersion.EProcess.VCCB;
				Messages.VerificationServerMessage.Instance.m_ieProcessVersion.m_uiMajorVersion = (uint) vccb.ApplicationMajorVersion;
				Messages.VerificationServerMessage.Instance.m_ieProcessVersion.m_uiMinorVersion = (uint) vccb.ApplicationMinorVersion;
                Messages.VerificationServerMessage.Instance.m_ieProcessVersion.m_uiBuildVersion = (uint)vccb.ApplicationBuildNumber;

                // Setting the platform identifier.
                Messages.VerificationServerMessage.Instance.m_iePlatform.Present = true;
                Messages.VerificationServerMessage.Instance.m_iePlatform.m_ePlatform = vccb._iMisc.Platform;

                if (CVerificationServer.Start(yValidateCode, clientReference, out systemReference, Messages.VerificationServerMessage.Instance))
				{	// Send Message ok
					yValidateCode._Interface = interFace;
					return(true);
				}
				else
				{	// Send Message not ok
					return(false);
				}
			}
		}


		/* Cancel interface function
		   Function:	Cancel the verification session
		   Parameters:	systemReference:	IncorrectData given at session start and needed for cancel
		   Returns:		-
		*/
		public static void Cancel(object systemReference)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		// Cancel request
				CVerificationServer.Cancel(systemReference);
			}
		}


		void IVerificationServer.IFailed(object systemReference, object clientReference, string description)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		_Interface.IValidateCodeFailed(systemReference, clientReference, EError.eUnspecified, description);
				// After a failure the handler is dropped, so this object forwards nothing more for
				// the session.
				_Interface = null;
			}
		}


		void IVerificationServer.IMessage(object systemReference, object clientReference, Messages.VerificationServerMessage message)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		// Not expected here
				cynotor.ng.logtrace.Log("Unexpected message received");
			}
		}


		void IVerificationServer.ISuccess(object systemReference, object clientReference, Messages.VerificationServerMessage message)
		{
			using(Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry()) 
			{		// Decode result from verification server
				if (message.m_ieResult.Present)
				{	// Resultcode found
					if (message.m_ieResult.m_bSuccess)
					{	// Business process done
						_Interface.IValidateCodeSuccess(systemReference, clientReference);
					}
					else
					{	// Business process failed
						// Only INVALID_VERIFICATION_CODE maps to eInvalidCode. The handler
						// receives the server description but not its result code.
						if (message.m_ieResult.m_eResult.Value == Messages.VerificationServerMessage.Result.EVerificationResult.INVALID_VERIFICATION_CODE)
						{
							_Interface.IValidateCodeFailed(systemReference, clientReference, ValidateCode.EError.eInvalidCode, message.m_ieResult.m_sDescription);
						}
						else
						{	
							_Interface.IValidateCodeFailed(systemReference, clientReference, EError.eUnspecified, message.m_ieResult.m_sDescription);
						}
					}
				}
				else
				{	// No ieResult found
					// A reply without a result IE is reported as unspecified, with a fixed
					// description.
					_Interface.IValidateCodeFailed(systemReference, clientReference, EError.eUnspecified, "Missing IE Result in VerificationServerMessage");
				}
			}
		}
	}
}
