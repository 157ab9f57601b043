/*
 * Bridges a VtpPrivate context to the SSL client and connection layer. connect starts an SSL
 * client toward the proxy, and that client answers through IClient.Success or Failed. Success
 * stores the connection handle and reports sslConnected; incoming bytes go to sslData. Failed,
 * Stopped and disconnect report sslDisconnected. Two handles track state: one for the pending
 * client while connecting, and one for the established connection. reset cancels whichever is set.
 */
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp
{
	public class SslConnection : Cynotor.Ng.Connections.Ssl.IClient, IConnection
	{
		/// <summary>
		/// Receives every connect, data and disconnect notification.
		/// </summary>
		private VtpPrivate context;
		/// <summary>
		/// Pending client handle, set by connect and cleared by Success, Failed or reset.
		/// </summary>
		private object _systemReferenceClient = null;

		/// <summary>
		/// Set in Success and cleared by reset or by a matching Stopped.
		/// </summary>
		public object SystemReferenceConnection { get; private set; }
		
		public SslConnection(VtpPrivate context)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				this.context = context;
				SystemReferenceConnection = null;
			}
		}

		public void reset()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// The pending attempt is cancelled first, so no callback from it is expected to
				// count once reset runs.
				if (_systemReferenceClient != null)
				{
					cynotor.ng.connections.ssl.client.Cancel(_systemReferenceClient);
					_systemReferenceClient = null;
				}

				if (SystemReferenceConnection != null)
				{
					cynotor.ng.connections.ssl.connection.Cancel(SystemReferenceConnection);
					SystemReferenceConnection = null;
				}
			}
		}
		
		public void connect(global::Cynotor.Ng.Connections.Vtp.proxy.VtpSettings.Proxy proxy)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// The proxy address is held as an integer and turned into text for the call. The
				// fixed port is 443, and the out argument fills the pending client handle.
				cynotor.ng.connections.ssl.client.Start(this, null, out _systemReferenceClient, IpAddress.IntToString(proxy.Address), 443, DataProtocol.Raw, true, "", "");
			}
		}
		
		public void disconnect(bool SignalState)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// Handles are released before the context is told, and SignalState passes through
				// unchanged.
				reset();

				context.sslDisconnected(SignalState);
			}
		}

		void Cynotor.Ng.Connections.Ssl.IClient.Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interFace, ref object clientReferenceConnection)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// The client handle is dropped because the connection handle now stands for the
				// link.
				_systemReferenceClient = null;

				SystemReferenceConnection = systemReferenceConnection;
				
				// Registers this object to receive IConnection callbacks for the new connection.
				interFace = this;
				
				context.sslConnected();
			}
		}
		
		void Cynotor.Ng.Connections.Ssl.IClient.Failed(object systemReferenceClient, object clientReferenceClient, string description)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				_systemReferenceClient = null;
				// A failed attempt always signals with true.
				context.sslDisconnected(true);
			}
		}
		
		void IConnection.Data(object SystemReference, object ClientReference, byte[] Data, int Offset, int Count)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// Passes the received bytes and their count on to the context.
				context.sslData(Data, Count);
			}
		}
		
		void IConnection.Stopped(object systemReference, object ClientReference, bool bAbnormal, string abnormalReason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// Only a stop for the current handle counts. A Stopped that arrives after reset
				// has cleared the handle is ignored, so sslDisconnected is not signalled twice.
				if (systemReference == SystemReferenceConnection)
				{
					SystemReferenceConnection = null;
					context.sslDisconnected(true);
				}
			}
		}
	}
}
