using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp
{
	/// <summary>
	/// Stateless adapter that starts and cancels a VtpPrivate; callers hold it as an opaque handle.
	/// </summary>
	internal class ClientImplementation : Client
	{
		internal static readonly ClientImplementation Instance = new ClientImplementation();

		private ClientImplementation()
		{
		}

		void Client.Start(IClient interfaceClient, object clientReference, out object systemReference, ISettings settings, string enforcedProxy)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				VtpPrivate vtpPrivate = new VtpPrivate(interfaceClient, settings, enforcedProxy, clientReference);
				// Handed out before start, so the handle is set whenever a callback arrives.
				systemReference = vtpPrivate;
				vtpPrivate.start();
			}
		}

		void Client.Cancel(ref object systemReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				VtpPrivate vtpPrivate = systemReference as VtpPrivate;

				if (vtpPrivate != null)
				{
					vtpPrivate.cancel();
				}

				systemReference = null;
			}
		}
	}
}
