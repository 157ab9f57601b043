/*
 * A single shared object routes Media calls onto VTP media sessions. Start builds a MediaSession
 * from the opaque VtpPrivate context and the stream settings, then returns that session as the
 * opaque reference. Cancel and Send cast the reference back to VtpSession. Callers must keep and
 * pass the object from Start, and each call runs inside a trace scope.
 */
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Vtp.Sessions;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp
{
	internal class MediaImplementation : Media
	{
		internal static readonly MediaImplementation Instance = new MediaImplementation();
		
		private MediaImplementation()
		{
		}
		
		bool Media.Start(object systemReferenceVtpClient, IMedia interFace, object clientReferenceConnection, out object systemReferenceConnection, string host, int port, byte payloadType, int samplesPerFrame, int? payloadSize)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// Cleared first so that a failed start returns null alongside false.
				systemReferenceConnection = null;

				VtpPrivate context = systemReferenceVtpClient as VtpPrivate;
				// Host, port, payload type, samples per frame and the optional payload size are
				// all fixed when the session is built.
				VtpSession session = new MediaSession(context, true, interFace, clientReferenceConnection, host, port, payloadType, samplesPerFrame, payloadSize);

				// No endpoint is passed here; the session relies on the values given to its
				// constructor.
				if (session.createVtpSession(null, null))
				{
					systemReferenceConnection = session;
					
					return true;
				}

				return false;
			}
		}
		
		void Media.Cancel(ref object systemReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				VtpSession session = systemReference as VtpSession;
				session.cancelVtpSession();
				// The caller's reference is nulled so a cancelled session is not reused.
				systemReference = null;
			}
		}
		
		void Media.Send(object systemReference, byte[] data)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				VtpSession session = systemReference as VtpSession;
				// A whole-array send maps to offset 0 and count data.Length.
				session.sendData(data, 0, data.Length);
			}
		}
		
		void Media.Send(object systemReference, byte[] data, int offset, int count)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				VtpSession session = systemReference as VtpSession;
				session.sendData(data, offset, count);
			}
		}
	}
}
