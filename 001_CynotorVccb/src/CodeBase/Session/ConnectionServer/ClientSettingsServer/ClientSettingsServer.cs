/*
 * Starts a client-settings session over the connection server and turns its callbacks into calls
 * on an IClientSettingsServer client. CSend.Start fills the shared
 * ClientSettingsServerMessage.Instance with device, user, product and application data. It passes
 * that message to CClientSettingsServer.Start, which wraps it as the payload of the shared
 * ConnectionServerMessage.Instance and opens the session. Replies come back through the
 * IConnectionServer methods, which check the result and payload elements, decode the payload into
 * a static message and call IMessage, IStopped or IFailed on the client. On a successful stop,
 * CSend sorts the returned settings by value type and saves them to the account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

using Cynotor.Vccb.Portal.ConnectionServer.ErrorServer;

namespace Cynotor.Vccb.CodeBase.Session.ConnectionServer.ClientSettingsServer 
{
	/// <summary>
	/// This class is used to communicate with the client settings server.
	/// </summary>
	internal class CClientSettingsServer : Cynotor.Vccb.Portal.IConnectionServer
	{

		#region Private variables.

		/// <summary>
		/// The client's callback. It is set only once the session has started, and set back to null
		/// after each IFailed report.
		/// </summary>
		private IClientSettingsServer _Interface;
		/// <summary>
		/// Shared by every instance as the decode target. The client receives this same object, so
		/// a later decode in any session rewrites what it holds.
		/// </summary>
		private static Messages.ClientSettingsServerMessage cMsg = new Messages.ClientSettingsServerMessage();
		#endregion Private variables.


		#region Public methods.

		/// <summary>
		/// This function makes a CClientSettingsServer object ready for handling. 
		/// </summary>
		/// <param name="interFace">Interfaceobject.</param>
		/// <param name="clientReference">clientReference.</param>
		/// <param name="systemReference">systemReference.</param>
		/// <param name="message">Message..</param>
		/// <returns>True if no problem occured, else false.</returns>
		public static bool Start(IClientSettingsServer interFace, object clientReference, out object systemReference, Messages.ClientSettingsServerMessage message)
		{
			using (CLogTrace.FunctionEntry())
			{
				systemReference = null;

				CClientSettingsServer oClientSettingsServer = new CClientSettingsServer();

				cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "ClientSettingsServerMessage", message);

				// The envelope is a shared singleton. It is cleared first so elements from its
				// last use are not sent again, then tagged CLIENT_SETTINGS_SERVER and given the
				// settings message as payload.
				Messages.ConnectionServerMessage.Instance.Clear();
				Messages.ConnectionServerMessage.Instance.ieMessageType.Present = true;
				Messages.ConnectionServerMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.ConnectionServerMessage.MessageType.EMessageType.CLIENT_SETTINGS_SERVER;

				Messages.ConnectionServerMessage.Instance.iePayload.Present = true;
				Messages.ConnectionServerMessage.Instance.iePayload.Data = message;

				// The client interface is bound only when the connection layer accepts the
				// session. On false the new object is left unbound and the caller gets false.
				if (Cynotor.Vccb.Portal.CConnectionServer.Start(oClientSettingsServer, clientReference, out systemReference, Messages.ConnectionServerMessage.Instance))
				{
					oClientSettingsServer._Interface = interFace;
					return(true);
				}
				else
				{
					return(false);
				}
			}
		}


		/// <summary>
		/// Cancels a client settings session.
		/// </summary>
		/// <param name="systemReference">Systemreference.</param> 
		public static void Cancel(object systemReference)
		{
			using (CLogTrace.FunctionEntry())
			{
				Cynotor.Vccb.Portal.CConnectionServer.Cancel(systemReference);
			}
		}

		#endregion Public methods.


		#region Implements IClientSettingsServer.

		void Cynotor.Vccb.Portal.IConnectionServer.IFailed(object systemReference, object clientReference, string description)
		{
			using (CLogTrace.FunctionEntry())
			{
				// The failure is forwarded before the reference is dropped, so this client gets
				// the report and no later callback reaches it through this object.
				_Interface.IFailed(systemReference, clientReference, description);
				_Interface = null;
			}
		}



		void Cynotor.Vccb.Portal.IConnectionServer.IMessage(object systemReference, object clientReference, Messages.ConnectionServerMessage message)
		{
			using (CLogTrace.FunctionEntry())
			{
				// A present payload that decodes goes to the client's IMessage. A decode failure
				// reports IFailed and unbinds. A missing payload also cancels the session before
				// unbinding.
				if (message.iePayload.Present)
				{
					if (cMsg.Decode(message.iePayload.Data))
					{
						cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "Received message from ClientSettingsServer:\n%s", cMsg.ToString());
						_Interface.IMessage(systemReference, clientReference, cMsg);
					}
					else
					{
						_Interface.IFailed(systemReference, clientReference, "Undecodable Payload in ConnectionServerMessage");
						_Interface = null;
					}
				}
				else
				{
					_Interface.IFailed(systemReference, clientReference, "Missing IE Payload in ConnectionServerMessage");
					Cynotor.Vccb.Portal.CConnectionServer.Cancel(systemReference);
					_Interface = null;
				}
			}
		}



		/// <summary>
		/// The checks run in order: result element present, success flag set, payload present,
		/// payload decodes. Only when all four pass does the client get IStopped. Each earlier exit
		/// sends its own description to IFailed, and only the missing-payload branch cancels the
		/// session.
		/// </summary>
		void Cynotor.Vccb.Portal.IConnectionServer.ISuccess(object systemReference, object clientReference, Messages.ConnectionServerMessage message)
		{
			using (CLogTrace.FunctionEntry())
			{
				if(message.ieResult.Present)
				{
					if (message.ieResult.m_bSuccess)
					{
						if(message.iePayload.Present)
						{
							// Clearing first stops elements that are absent from this payload from
							// carrying over from the previous decode.
							cMsg.Clear();
				
							if (cMsg.Decode(message.iePayload.Data))
							{
								cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "Received message from ClientSettingsServer:\n%s", cMsg.ToString());
								_Interface.IStopped(systemReference, clientReference, cMsg);
							}
							else
							{
								_Interface.IFailed(systemReference, clientReference, "Undecodable Payload in ConnectionServerMessage");
								_Interface = null;
							}
						}
						else
						{
							_Interface.IFailed(systemReference, clientReference, "Missing IE Payload in ConnectionServerMessage");
							Cynotor.Vccb.Portal.CConnectionServer.Cancel(systemReference);
							_Interface = null;
						}
					}
					else
					{
						_Interface.IFailed(systemReference, clientReference, "Unsuccessful IE Result in ConnectionServerMessage");
						_Interface = null;
					}
				}
				else
				{
					_Interface.IFailed(systemReference, clientReference, "Missing IE Result in ConnectionServerMessage");
					_Interface = null;
				}
			}
		}


		#endregion Implements IClientSettingsServer.
	}



	/// <summary>
	/// This class is used to send the client start information and store the settings returned.
	/// </summary>
	public class CSend : IClientSettingsServer
	{
		static Messages.ClientSettingsServerMessage cMsg = new Messages.ClientSettingsServerMessage();

		/// <summary>
		/// This function makes a CSend object ready for handling. 
		/// </summary>
		/// <param name="clientReference">clientReference.</param>
		/// <param name="systemReference">systemReference.</param>
		public static void Start(object clientReference, out object systemReference)
		{
			// The request is typed CLIENT_START_INFORMATION. A new CSend becomes the callback
			// object, so replies end in this class's IFailed, IMessage and IStopped.
			using (CLogTrace.FunctionEntry())
			{
				systemReference = null;
				CSend SendInstance = new CSend();

				// The shared message is cleared before filling, and this same instance is then
				// passed on as the envelope's payload.
				Messages.ClientSettingsServerMessage.Instance.Clear();
				Messages.ClientSettingsServerMessage.Instance.ieMessageType.Present = true;
				Messages.ClientSettingsServerMessage.Instance.ieMessageType.eMessageType = Messages.ClientSettingsServerMessage.MessageType.EMessageType.CLIENT_START_INFORMATION;
					
				Messages.ClientSettingsServerMessage.Instance.ieDeviceInfo.Present = true;
				Messages.ClientSettingsServerMessage.Instance.ieDeviceInfo.ePlatform = vccb._iMisc.Platform;
				Messages.ClientSettingsServerMessage.Instance.ieDeviceInfo.sPlatformVersion = vccb._iMisc.GetOsVersion();
				Messages.ClientSettingsServerMessage.Instance.ieDeviceInfo.sManufacturer = vccb._iMisc.GetDeviceManufacturer();
				Messages.ClientSettingsServerMessage.Instance.ieDeviceInfo.sModel = vccb._iMisc.GetDeviceModel();
				Messages.ClientSettingsServerMessage.Instance.ieDeviceInfo.sProximitySensorName = "";

				// User information is added only when the account username is not the empty
				// string. Otherwise the element stays absent after the Clear above.
				if(vccb.account.Username != string.Empty)
				{
				Messages.ClientSettingsServerMessage.Instance.ieUserInformation.Present = true;
                Messages.ClientSettingsServerMessage.Instance.ieUserInformation.sUsername = vccb.account.Username;
                Messages.ClientSettingsServerMessage.Instance.ieUserInformation.cPublicIp = vccb.account.PublicAddress;
				}

				Messages.ClientSettingsServerMessage.Instance.ieWxxProductNr.Present = true;
				Messages.ClientSettingsServerMessage.Instance.ieWxxProductNr.uiWxxProductNr = vccb.account.WxxProductNr;
				Messages.ClientSettingsServerMessage.Instance.ieApplicationInformation.Present = true;
				Messages.ClientSettingsServerMessage.Instance.ieApplicationInformation.eApplicationType = Messages.ClientSettingsServerMessage.ApplicationInformation.EApplicationType.VCCB;
				Messages.ClientSettingsServerMessage.Instance.ieApplicationInformation.uiMajor = (uint) vccb.ApplicationMajorVersion;
				Messages.ClientSettingsServerMessage.Instance.ieApplicationInformation.uiMinor = (uint) vccb.ApplicationMinorVersion;
				Messages.ClientSettingsServerMessage.Instance.ieApplicationInformation.uiBuild = (uint) vccb.ApplicationBuildNumber;

				CClientSettingsServer.Start(SendInstance, clientReference, out systemReference, Messages.ClientSettingsServerMessage.Instance);
				
			}
		}


		/// <summary>
		/// Cancels an CClientSettingsServer.
		/// </summary>
		/// <param name="systemReference">The CClientSettingsServer which will stop.</param>
		public static void Cancel(object systemReference)
		{
			using (CLogTrace.FunctionEntry())
			{
				CClientSettingsServer.Cancel(systemReference);
			}
		}


		#region Implements IClientSettingsServer.

		/// <summary>
		/// Failures are only traced. No retry or state change happens here.
		/// </summary>
		void IClientSettingsServer.IFailed(object systemReference, object clientReference, string description)
		{
			using (CLogTrace.FunctionEntry())
			{
				cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "Failed: %s", description);
			}
		}



		void IClientSettingsServer.IMessage(object systemReference, object clientReference, Messages.ClientSettingsServerMessage message)
		{
			using (CLogTrace.FunctionEntry())
			{
				cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "Received message from ClientSettingsServer:\n%s", message.ToString());
			}
	}


		void IClientSettingsServer.IStopped(object systemReference, object clientReference, Messages.ClientSettingsServerMessage message)
		{
			using (CLogTrace.FunctionEntry())
			{
				// Settings are processed only when the result element is present and reports
				// success. Otherwise the reply is ignored apart from tracing.
				if (message.ieResult.Present && message.ieResult.bSuccess)
				{
					// Each setting goes into one of three dictionaries according to its value
					// type. For example, key "a" of type INTEGER with value "42" ends as
					// dictionaryKeyInteger["a"] = 42.
					int iCount = message.ieaSettings.Count();
					if(iCount > 0)
					{
						Dictionary<string, string> dictionaryKeyString = new Dictionary<string, string>();
						Dictionary<string, int> dictionaryKeyInteger = new Dictionary<string, int>();
						Dictionary<string, bool> dictionaryKeyBool = new Dictionary<string, bool>();
						
						for(int i = 0; i < iCount; i++)
						{
							switch(message.ieaSettings[i].eType.Value)
							{
							  case Messages.ClientSettingsServerMessage.Setting.EValueType.STRING:
								  dictionaryKeyString.Add(message.ieaSettings[i].sKey, message.ieaSettings[i].sValue);
								break;
							  case Messages.ClientSettingsServerMessage.Setting.EValueType.INTEGER:
								  // Convert.ToInt32 throws FormatException on non-numeric text
								  // such as "4x", and turns a null string into 0.
								  int iIntValue = Convert.ToInt32((string)message.ieaSettings[i].sValue);
								  dictionaryKeyInteger.Add(message.ieaSettings[i].sKey, iIntValue);
								  break;
							  case Messages.ClientSettingsServerMessage.Setting.EValueType.BOOL :
								  bool result;
								  // Boolean.TryParse accepts "true" or "false" in any letter case.
								  // Any other text, such as "1", is skipped without an error.
								  if(Boolean.TryParse(message.ieaSettings[i].sValue, out result))
								  {
									  dictionaryKeyBool.Add(message.ieaSettings[i].sKey, result);
								  }
								  break;
							}
						}
					// This runs only when at least one setting arrived, and settings of other
					// value types are left out. Dictionary.Add throws ArgumentException if a key
					// repeats within one type.
					vccb.account.SaveClientServerSettings(dictionaryKeyString, dictionaryKeyInteger, dictionaryKeyBool);
					}
				}
									
				
			}
		}

		#endregion Implements IClientSettingsServer.
	}


}
