/*
 * Holds per-connection statistics for SSL connections, and passes calls made with an opaque system
 * reference on to the per-connection or per-client object behind it. StatisticsRecord exposes
 * counters that code in this assembly fills in, and works out the transmit and receive rates from
 * them only when they are read. ConnectionImplementation and ClientImplementation are singletons
 * with no state of their own: each call casts the reference back to a ConnectionInstance or
 * ClientInstance and forwards to it. Ssl bundles the two singletons into one object. A client's
 * system reference is the one ClientImplementation.Start hands out, and it must be passed back
 * unchanged to the later calls.
 */
namespace Cynotor.Ng.Connections.Ssl {
	public class StatisticsRecord {
		public enum EState {
			OutboundConfigured,
			OutboundConnected,
			InboundConnected,
			Disconnected
		}

		/// <summary>
		/// All of these properties have internal setters, so only code in this assembly updates
		/// them; the rate properties below read BytesTX and BytesRX.
		/// </summary>
		public EState State { get; internal set; }
		public string DisplayName { get; internal set; }
		public string CertificateName { get; internal set; }
		public System.DateTime UtcCreateTime { get; internal set; }
		public string SourceEP { get; internal set; }
		public string TargetEP { get; internal set; }
		public long BytesTX { get; internal set; }
		public long BytesRX { get; internal set; }
		/// <summary>
		/// Time of the last transmit-rate calculation. It starts as DateTime.MinValue, so the first
		/// read of BytesSecTx always recalculates, and with that huge interval the first rate comes
		/// out as 0 for any realistic byte count.
		/// </summary>
		private System.DateTime LastCalculationTx;
		private int LastBytesPerSecondTx = 0;
		private long LastNrOfBytesTx = 0;
		/// <summary>
		/// Reading this property changes state. It recalculates at most once per second of
		/// wall-clock time and otherwise returns the cached rate. The rate is the growth of BytesTX
		/// since the last calculation divided by the elapsed seconds. Example: BytesTX grew from
		/// 10000 to 15000 over 2500 ms, giving 5000 / 2.5 = 2000, which later reads return until
		/// another second has passed.
		/// </summary>
		public int BytesSecTx {
			get{
				System.DateTime now = System.DateTime.Now;
				System.TimeSpan dif = now - LastCalculationTx;
				if(dif.TotalMilliseconds >= 1000) {
					// The cast to int drops any fractional bytes per second.
					LastBytesPerSecondTx = (int)((BytesTX - LastNrOfBytesTx) / (dif.TotalMilliseconds / 1000));
					LastCalculationTx = now;
					LastNrOfBytesTx = BytesTX;
				}
				return LastBytesPerSecondTx;
			}
		}
		private System.DateTime LastCalculationRx;
		private int LastBytesPerSecondRx = 0;
		private long LastNrOfBytesRx = 0;
		/// <summary>
		/// Uses the same once-per-second scheme as BytesSecTx, applied to BytesRX with its own
		/// timestamp and cached values.
		/// </summary>
		public int BytesSecRx {
			get{
				System.DateTime now = System.DateTime.Now;
				System.TimeSpan dif = now - LastCalculationRx;
				if(dif.TotalMilliseconds >= 1000) {
					LastBytesPerSecondRx = (int)((BytesRX - LastNrOfBytesRx) / (dif.TotalMilliseconds / 1000));
					LastCalculationRx = now;
					LastNrOfBytesRx = BytesRX;
				}
				return LastBytesPerSecondRx;
			}
		}
	}
}

namespace Cynotor.Ng.Connections.Ssl.Private {
	using System.Security.Authentication;
	using System.Security.Cryptography.X509Certificates;
	using System.Net.Security;
	using System.Net.NetworkInformation;
	using System.IO.Pipes;

	/// <summary>
	/// Singleton that forwards each connection call to the ConnectionInstance behind the system
	/// reference. The reference is cast with as, so a null or a reference of another type becomes
	/// null and the forwarded call throws NullReferenceException.
	/// </summary>
	internal class ConnectionImplementation: Connection {
		#region InterfaceImplementation: Connection
		public void Send(object systemReference, byte[] data) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				ConnectionInstance INTERNAL_DATA=systemReference as ConnectionInstance;
				INTERNAL_DATA.Send(data);
			}
		}
		public void Send(object systemReference, byte[] data, int offset, int count) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				ConnectionInstance INTERNAL_DATA=systemReference as ConnectionInstance;
				INTERNAL_DATA.Send(data, offset, count);
			}
		}
		public void Cancel(object systemReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				ConnectionInstance INTERNAL_DATA=systemReference as ConnectionInstance;
				INTERNAL_DATA.Cancel();
			}
		}
		/// <summary>
		/// The ref overload cancels and then sets the caller's variable to null, so the caller's
		/// copy no longer points at the cancelled connection.
		/// </summary>
		public void Cancel(ref object systemReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				Cancel(systemReference);
				systemReference=null;
			}
		}
		public void Stop(object systemReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				ConnectionInstance INTERNAL_DATA=systemReference as ConnectionInstance;
				INTERNAL_DATA.Stop();
			}
		}
		/// <summary>
		/// Like the ref overload of Cancel, this stops the connection and then sets the caller's
		/// variable to null.
		/// </summary>
		public void Stop(ref object systemReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				Stop(systemReference);
				systemReference=null;
			}
		}
		public void DisableWatchdog(object systemReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				ConnectionInstance INTERNAL_DATA=systemReference as ConnectionInstance;
				INTERNAL_DATA.DisableWatchdog();
			}
		}
		/// <summary>
		/// Stores the callback interface on the instance, replacing any interface set before.
		/// </summary>
		public void SetInterface(object systemReference, IConnection interFace) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				ConnectionInstance INTERNAL_DATA=systemReference as ConnectionInstance;
				INTERNAL_DATA._ItfConnection=interFace;
			}
		}
		/// <summary>
		/// Returns the literal text "null" when no remote endpoint is known, whereas
		/// RemoteEndPointIP and LocalEndPointIP return a null reference in that case.
		/// </summary>
		public string RemoteEndPoint(object systemReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				ConnectionInstance INTERNAL_DATA=systemReference as ConnectionInstance;
				if(INTERNAL_DATA.RemoteEndPoint!=null)
					return INTERNAL_DATA.RemoteEndPoint.ToString();
				return "null";
			}
		}
		public System.Net.IPEndPoint RemoteEndPointIP(object systemReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				ConnectionInstance INTERNAL_DATA=systemReference as ConnectionInstance;
				if(INTERNAL_DATA.RemoteEndPointIP!=null)
					return INTERNAL_DATA.RemoteEndPointIP;
				return null;
			}
		}
		public System.Net.IPEndPoint LocalEndPointIP(object systemReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.TcpConnection, this ) ) {
				ConnectionInstance INTERNAL_DATA=systemReference as ConnectionInstance;
				if(INTERNAL_DATA.LocalEndPointIP!=null)
					return INTERNAL_DATA.LocalEndPointIP;
				return null;
			}
		}
		#endregion

		/// <summary>
		/// The private constructor makes the static Instance the only object of this class.
		/// </summary>
		private ConnectionImplementation() {}
		internal static readonly ConnectionImplementation Instance = new ConnectionImplementation();
	}
}

namespace Cynotor.Ng.Connections.Ssl.Private {
	using System.Net.Security;
	using System.Security.Authentication;

	/// <summary>
	/// Client-side singleton. Each Start call creates a new ClientInstance and assigns it to
	/// systemReference before starting it; that same object is the reference later passed to
	/// Cancel.
	/// </summary>
	internal class ClientImplementation: Client {
		#region InterfaceImplementation: Client
		public void Start(IClient interfaceClient, object clientReference, out object systemReference, string endpoint, int port, DataProtocol dataProtocol, bool allowUntrustedServerCertificate, string displayName, string useClientCertificateWithName) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.SslClient, this ) ) {
				ClientInstance INTERNAL_Data = new ClientInstance();
				systemReference = INTERNAL_Data;
				INTERNAL_Data.Start(interfaceClient, clientReference, endpoint, port, dataProtocol, allowUntrustedServerCertificate, displayName, useClientCertificateWithName);
			}
		}
		public void Cancel(object systemReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.SslClient, this ) ) {
				ClientInstance INTERNAL_DATA = systemReference as ClientInstance;
				// Unlike ConnectionImplementation, Cancel checks the cast, and throws
				// System.Exception with a message when the reference is null or not a
				// ClientInstance.
				if ( INTERNAL_DATA == null )
				{
					throw new System.Exception("This systemreference appears not to be a valid client systemreference");
				}
				INTERNAL_DATA.Cancel();
			}
		}
		public void Cancel(ref object systemReference) {
			using( Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry( Cynotor.Ng.LogTrace.Activity.SslClient, this ) ) {
				Cancel(systemReference);
				systemReference=null;
			}
		}
		#endregion

		public static readonly ClientImplementation Instance = new ClientImplementation();
	}

	/// <summary>
	/// Bundles the connection and client singletons into one object reachable through the internal
	/// Instance; the private constructor allows no other instance.
	/// </summary>
	public class Ssl {
		public Cynotor.Ng.Connections.Ssl.Connection connection = ConnectionImplementation.Instance;
		public Cynotor.Ng.Connections.Ssl.Client client = ClientImplementation.Instance;

		private Ssl() {}
		internal static readonly Ssl Instance = new Ssl();
	}
}
