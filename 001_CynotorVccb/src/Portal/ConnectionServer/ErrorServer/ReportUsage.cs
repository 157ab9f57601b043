/*
 * Sends a usage report to the error server. Start marks the caller's message as a module request
 * and sets an empty error header and short text. It leaves medium text, long text and the
 * rule-processor element absent, then opens an error-server session with no client reference. The
 * callbacks that come back do nothing beyond trace entry.
 */
using Cynotor.Ng.LogTrace;
using static Cynotor.Ng.Misc.NumberPlan;
using Cynotor.Ng.Messaging;

using Cynotor.Vccb.Portal.ConnectionServer.ErrorServer;


namespace Cynotor.Vccb.Portal.ConnectionServer.ErrorServer
{
	/// <summary>
	/// This class reports usage to the error server.
	/// </summary>
	public class ReportUsage : IErrorServer
	{
		#region Private variables.

		/// <summary>
		/// Receives the session reference from CErrorServer.Start. Nothing shown reads it back.
		/// </summary>
		private object SystemReferenceSession;

		#endregion Private variables.


		#region Constructors and destructors.

		/// <summary>
		/// The constructor.
		/// </summary>
		private ReportUsage()
		{}
	
	#endregion Constructors and destructors.


		#region Public methods.

		/// <summary>
		/// This function makes a ReportUsage object ready for handling and sends the message.  
		/// </summary>
		public static void Start(Messages.ErrorServerMessage Message)
		{
			using (CLogTrace.FunctionEntry())
			{
				ReportUsage yReportUsage = new ReportUsage();

				// The caller's message is changed in place, so these element settings stay on that
				// object after the call.
				Message.ieMessageType.Present = true;
				Message.ieMessageType.eType = Messages.ErrorServerMessage.MessageType.EMessageType.ERRORSERVER_MODULE_REQUEST;

				Message.ieErrorInfo.Present = true;
				Message.ieErrorInfo.sHeader = "";
				Message.ieErrorInfo.sShortText = "";
				Message.ieErrorInfo.ieMediumText.Present = false;
				Message.ieErrorInfo.ieLongText.Present = false;

				Message.ieRuleProcessorMessage.Present = false;

				// A null client reference is passed, since no caller callback exists to receive
				// results.
				CErrorServer.Start(yReportUsage, null, out yReportUsage.SystemReferenceSession, Message);
			}
		}

		#endregion Public methods.


		#region Implements IErrorServer.

		void IErrorServer.IFailed( object systemReference, object clientReference, string description)
		{
			using (CLogTrace.FunctionEntry())
			{
			}
		}


		void IErrorServer.IMessage(object systemReference, object clientReference, Messages.ErrorServerMessage message)
		{
			using (CLogTrace.FunctionEntry())
			{}
		}


		void IErrorServer.IStopped(object systemReference, object clientReference, Messages.ErrorServerMessage message)
		{
			using (CLogTrace.FunctionEntry())
			{}
		}


		#endregion Implements IErrorServer.
	}
}
