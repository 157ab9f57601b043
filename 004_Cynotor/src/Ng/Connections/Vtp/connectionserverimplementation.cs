/*
 * A single shared object routes ConnectionServer calls onto VTP sessions. Start wraps the opaque
 * VtpPrivate context in a ConnectionServerSession and returns that session as the opaque
 * connection reference. Cancel and Send cast the reference back to VtpSession. Callers must
 * therefore pass the object produced by Start to every later call, and each call runs inside a
 * trace scope.
 */
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Vtp.Sessions;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp
{
	internal class ConnectionServerImplementation : ConnectionServer
	{
		/// <summary>
		/// Only instance; the private constructor stops any other from being built.
		/// </summary>
		internal static readonly ConnectionServerImplementation Instance = new ConnectionServerImplementation();

		private ConnectionServerImplementation()
		{
		}

		bool ConnectionServer.Start(object systemReferenceVtpClient, IConnectionServer interFace, object clientReferenceConnection, out object systemReferenceConnection, string endpointAddress, int? endpointPort)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// Cleared first so that a failed start leaves the caller holding null.
				systemReferenceConnection = null;

				VtpPrivate context = systemReferenceVtpClient as VtpPrivate;
				VtpSession session = new ConnectionServerSession(context, true, interFace, clientReferenceConnection);

				// The session is handed out only if createVtpSession succeeds; otherwise it is
				// dropped and the caller gets false.
				if (session.createVtpSession(endpointAddress, endpointPort))
				{
					systemReferenceConnection = session;
					
					return true;
				}

				return false;
			}
		}

		void ConnectionServer.Cancel(ref object systemReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				VtpSession session = systemReference as VtpSession;
				session.cancelVtpSession();
				// Clearing through ref stops the caller from reusing a cancelled session.
				systemReference = null;
			}
		}

		void ConnectionServer.Send(object systemReference, byte[] data)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				VtpSession session = systemReference as VtpSession;
				// Sends the whole array through the ranged path; for example, a 10-byte array
				// becomes offset 0, count 10.
				session.sendData(data, 0, data.Length);
			}
		}
		
		void ConnectionServer.Send(object systemReference, byte[] data, int offset, int count)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				VtpSession session = systemReference as VtpSession;
				session.sendData(data, offset, count);
			}
		}
	}
}
