/*
 * Maintains one client link to a connection server over plain TCP, SSL or a VTP tunnel. It does
 * this with a state machine of singleton state objects (Null, Testing, Connecting, Connected,
 * Waiting), and the private state property forwards Start, Cancel, Reconnect, most transport
 * callbacks and all timer expiries to the current one. Start either runs a connection selector
 * that picks SSL or VTP, or, when a connection type was set through SetConnectionParameters,
 * connects at once. BeginConnect then opens the transport that ConnectionType resolves to, and the
 * transport's success callback moves the machine to Connected. Outgoing messages are built in the
 * shared VoipClientAndConnectionServerMessage.Instance, stamped with a version range, encoded and
 * written to whichever transport is open, and incoming bytes are decoded into that same instance.
 * Address, port, type, selector choice and retest count live in static fields, so every instance
 * shares them and they outlast reconnects.
 */
using System;
using System.Net.NetworkInformation;
using Messages;
using static cynotor.ng;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Ssl;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.Connections.Vtp;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;
using Cynotor.Vccb.Portal;

namespace Cynotor.Vccb
{
    /// <summary>
    /// The library callback interfaces are implemented explicitly, so each transport (TCP, SSL, VTP
    /// client, VTP connection server), the timer service and the selector call back into this one
    /// object. Each callback turns its event into a call on the current state object.
    /// </summary>
    public class Connection : ITimers, Cynotor.Ng.Connections.Tcp.IClient, IConnection, Cynotor.Ng.Connections.Ssl.IClient, Cynotor.Ng.Connections.Vtp.IClient, Cynotor.Ng.Connections.Vtp.IConnectionServer, IVtpConnectionSelector
    {
        /// <summary>
        /// Set by Init and reset to null by the constructor. ConnectionServerAddress falls back to
        /// it only when no custom address is set.
        /// </summary>
        private static string _DefaultConnectionServerAddress;

        /// <summary>
        /// Counts SSL connects begun since the last Start, Cancel, Reconnect or parameter change.
        /// BeginConnect increments it, and StateConnecting.ConnectError compares it with
        /// _MaxSslConnectionAttempts to decide between retrying SSL and falling back to VTP.
        /// </summary>
        private int SslConnectionAttempts;

        /// <summary>
        /// Handle of a TCP connect still in progress. It is cleared on Success or Failed, so a
        /// non-null value means an attempt is pending.
        /// </summary>
        private object _TcpClient;

        /// <summary>
        /// Handle of an open TCP connection. Send checks it first, so it takes priority over SSL
        /// and VTP when several are set.
        /// </summary>
        private object _TcpConnection;

        /// <summary>
        /// Handle of an SSL connect still in progress, cleared on Success or Failed and cancelled
        /// by CancelConnect.
        /// </summary>
        private object _SslClient;

        /// <summary>
        /// Handle of an open SSL connection. Send uses it when no TCP connection is set.
        /// </summary>
        private object _SslConnection;

        /// <summary>
        /// Handle of the VTP client. Unlike the TCP and SSL client handles, it is kept after the
        /// client connects, because the connection server session runs on top of it.
        /// </summary>
        private object _VtpClient;

        /// <summary>
        /// Handle of the connection server session running over the VTP client. It is filled by the
        /// out parameter of connectionserver.Start in Vtp.IClient.Connected.
        /// </summary>
        private object _VtpConnection;

        /// <summary>
        /// Reference of the 10 second auto-reconnect timer. ITimers.Expired compares against it to
        /// route expiry to ReconnectTimerExpired.
        /// </summary>
        private object _SystemReferenceReconnectTimer;

        /// <summary>
        /// Both the 30 second selector retest timer and the 10 second call-active retry timer write
        /// this one field, so only the most recently started of them is recognized in Expired.
        /// Either kind of expiry is delivered as RetestTimerExpired.
        /// </summary>
        private object _SystemReferenceVtpTimer;

        /// <summary>
        /// Reference of a running connection selector test, set by StartTesting and cleared when
        /// its result arrives.
        /// </summary>
        private object _SystemReferenceVtpSelector;

        internal event Connection.ConnectErrorEventHandler ConnectErrorEvent;

        internal event EventHandler ConnectedEvent;

        internal event EventHandler DisconnectedEvent;

        internal event MessageEventHandler MessageEvent;

        /// <summary>
        /// Written by the state setter with the outgoing state on every transition. It is never
        /// read in this class.
        /// </summary>
        private Connection.State _previousState = Connection.StateNull.Instance;

        /// <summary>
        /// All instances start in StateNull, which accepts only Start, Reconnect and Cancel.
        /// </summary>
        private Connection.State _State = Connection.StateNull.Instance;

        /// <summary>
        /// Used when no custom port is set.
        /// </summary>
        private static int _DefaultConnectionServerPort = 443;

        /// <summary>
        /// Delay in milliseconds (30 seconds) between a VTP connection coming up, or a VTP retest
        /// result, and the next selector retest.
        /// </summary>
        private static uint _VtpTryConnectTcpTimeoutMilliSeconds = 30000U;

        /// <summary>
        /// Delay in milliseconds (10 seconds) before retrying a retest or reconnect that was put
        /// off because a call was active.
        /// </summary>
        private static uint _VtpTryConnectRetryWhenCallTimeoutMs = 10000U;

        /// <summary>
        /// Bound on retest rounds while connected over VTP. TestingFinished increments
        /// _TestIfTcpPossibleCount before comparing, so with 2 the first VTP result schedules
        /// another retest and the second does not.
        /// </summary>
        private static uint _VtpTryConnectTcpMaxRetries = 2U;

        /// <summary>
        /// With attempts counted from 1, a value of 3 allows three SSL connects before falling back
        /// to VTP.
        /// </summary>
        private static int _MaxSslConnectionAttempts = 3;

        /// <summary>
        /// Overrides set via SetConnectionParameters. A null value means the default or the
        /// selector decides.
        /// </summary>
        private static string _CustomConnectionServerAddress = null;

        private static int? _CustomConnectionServerPort = null;

        private static string _CustomVTPProxy = null;

        private static string _CustomServiceProcessor = null;

        /// <summary>
        /// Counts selector results received while connected. Every cancel helper and StateWaiting
        /// resets it to 0, so each new connection gets a fresh set of retest rounds.
        /// </summary>
        private static uint _TestIfTcpPossibleCount = 0U;

        /// <summary>
        /// When this has a value, Start and Reconnect skip the selector and connect directly with
        /// this type. It is also the only type TCP can be chosen through.
        /// </summary>
        internal static Connection.ConnectionTypeEnum? _CustomConnectionType = null;

        /// <summary>
        /// Last selector decision. It holds null until a test returns SSL or VTP, is reset to null
        /// on NOINTERNET, and is forced to VTP after the SSL retries run out.
        /// </summary>
        private static VtpConnectionSelector.eResult? _VtpSelectorChoice = null;

        internal Connection()
        {
            this.AutoReconnect = false;
            // The default address is static, so constructing any instance clears it for all of
            // them. Init must therefore be called after construction.
            Connection._DefaultConnectionServerAddress = null;
        }

        /// <summary>
        /// Stores new overrides and reconnects only when at least one of the five compared values
        /// changed. Calling again with identical values is a no-op.
        /// </summary>
        public void SetConnectionParameters(string ConnectionServerAddress, int? ConnectionServerPort, Connection.ConnectionTypeEnum? ConnectionType, string CustomVtpProxy, string CustomServiceProcessor, uint? GatewaySpecifier)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                logtrace.TraceFunctionParameter(0, "ConnectionServerAddress", ConnectionServerAddress);
                logtrace.TraceFunctionParameter(0, "ConnectionServerPort   ", ConnectionServerPort);
                logtrace.TraceFunctionParameter(0, "ConnectionType         ", ConnectionType);
                logtrace.TraceFunctionParameter(0, "CustomVtpProxy         ", CustomVtpProxy);
                logtrace.TraceFunctionParameter(0, "CustomServiceProcessor ", CustomServiceProcessor);
                // GatewaySpecifier is not part of this comparison, so a call that changes only it
                // leaves the stored value untouched.
                if (Connection._CustomConnectionServerAddress != ConnectionServerAddress
                    || Connection._CustomConnectionServerPort != ConnectionServerPort
                    || Connection._CustomConnectionType != ConnectionType
                    || Connection._CustomVTPProxy != CustomVtpProxy
                    || Connection._CustomServiceProcessor != CustomServiceProcessor)
                {
                    Connection._CustomConnectionServerAddress = ConnectionServerAddress;
                    Connection._CustomConnectionServerPort = ConnectionServerPort;
                    Connection._CustomConnectionType = ConnectionType;
                    Connection._CustomVTPProxy = CustomVtpProxy;
                    Connection._CustomServiceProcessor = CustomServiceProcessor;
                    Connection.GatewaySpecifier = GatewaySpecifier;
                    // The attempt counter is reset before reconnecting, so a new configuration
                    // gets the full three SSL attempts. In StateNull, Reconnect only logs, so the
                    // new values take effect at the next Start.
                    this.SslConnectionAttempts = 0;
                    this.state.Reconnect(this);
                }
            }
        }

        /// <summary>
        /// Supplies the fallback address. It must run after the constructor, which nulls the same
        /// static field.
        /// </summary>
        public void Init(string DefaultConnectionServerAddress)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                logtrace.TraceFunctionParameter(0, "DefaultConnectionServerAddress", DefaultConnectionServerAddress);
                Connection._DefaultConnectionServerAddress = DefaultConnectionServerAddress;
            }
        }

        /// <summary>
        /// Custom address wins when set. Otherwise the Init value is used, which is null if Init
        /// was not called.
        /// </summary>
        public static string ConnectionServerAddress
        {
            get
            {
                if (Connection._CustomConnectionServerAddress == null)
                {
                    return Connection._DefaultConnectionServerAddress;
                }
                return Connection._CustomConnectionServerAddress;
            }
        }

        /// <summary>
        /// Example: with no custom port this returns 443; after SetConnectionParameters(…, 8080, …)
        /// it returns 8080.
        /// </summary>
        public static int ConnectionServerPort
        {
            get
            {
                if (!Connection._CustomConnectionServerPort.HasValue)
                {
                    return Connection._DefaultConnectionServerPort;
                }
                return Connection._CustomConnectionServerPort.Value;
            }
        }

        /// <summary>
        /// Resolved in priority order: custom type, then selector choice, then SSL. For example,
        /// with no custom type and a selector result of VTP it returns Vtp; before any test it
        /// returns Ssl.
        /// </summary>
        public static Connection.ConnectionTypeEnum ConnectionType
        {
            get
            {
                if (Connection._CustomConnectionType.HasValue)
                {
                    return Connection._CustomConnectionType.Value;
                }
                if (Connection._VtpSelectorChoice.HasValue)
                {
                    switch (Connection._VtpSelectorChoice.Value)
                    {
                        case VtpConnectionSelector.eResult.VTP:
                            return Connection.ConnectionTypeEnum.Vtp;
                        case VtpConnectionSelector.eResult.SSL:
                            return Connection.ConnectionTypeEnum.Ssl;
                        default:
                            // This class only ever stores SSL or VTP in _VtpSelectorChoice, so
                            // this branch is reached only through some other value of that enum.
                            throw new InvalidOperationException("Impossible option");
                    }
                }
                return Connection.ConnectionTypeEnum.Ssl;
            }
        }

        /// <summary>
        /// Returns only the custom value, which is null until SetConnectionParameters supplies one.
        /// </summary>
        public static string ServiceProcessor
        {
            get
            {
                return Connection._CustomServiceProcessor;
            }
        }

        /// <summary>
        /// Written only inside SetConnectionParameters, alongside the other overrides.
        /// </summary>
        public static uint? GatewaySpecifier { get; private set; }

        /// <summary>
        /// True only while in StateConnected. Testing, Connecting and Waiting all report false.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.state == Connection.StateConnected.Instance;
            }
        }

        /// <summary>
        /// When true, a failed connect or a NOINTERNET selector result starts the 10 second
        /// reconnect timer and moves to StateWaiting instead of raising ConnectErrorEvent.
        /// </summary>
        internal bool AutoReconnect { get; set; }

        /// <summary>
        /// Start is accepted in StateNull (begins testing or connecting) and in StateConnecting
        /// (ignored). In any other state the base State throws InvalidOperationException.
        /// </summary>
        public void Start()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this.SslConnectionAttempts = 0;
                this.state.Start(this);
            }
        }

        /// <summary>
        /// Every state overrides Cancel, so this is valid at any time. Each state tears down its
        /// own pending work and returns to StateNull.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this.SslConnectionAttempts = 0;
                this.state.Cancel(this);
            }
        }

        /// <summary>
        /// Every state overrides Reconnect. The attempt counter is reset first so the fresh attempt
        /// gets the full SSL retry budget.
        /// </summary>
        public void Reconnect()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this.SslConnectionAttempts = 0;
                this.state.Reconnect(this);
            }
        }

        /// <summary>
        /// All Send overloads reuse the single shared message instance. Clear comes first so fields
        /// from the previous message, including one just decoded from the server, are not sent
        /// along.
        /// </summary>
        internal void Send(UserAccountMessage Message)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                VoipClientAndConnectionServerMessage.Instance.Clear();
                VoipClientAndConnectionServerMessage.Instance.ieUserAccountMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieUserAccountMessage.Message = Message;
                this.Send(VoipClientAndConnectionServerMessage.Instance);
            }
        }

        /// <summary>
        /// Wraps the signaling and simple call control parts into one call control element of the
        /// envelope.
        /// </summary>
        internal void Send(AdditionalCynotorVoipSignalingMessage M1, SimpleCallControlMessage M2)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                VoipClientAndConnectionServerMessage.Instance.Clear();
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Message = M1;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieSimpleCallControlMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieSimpleCallControlMessage.Message = M2;
                this.Send(VoipClientAndConnectionServerMessage.Instance);
            }
        }

        /// <summary>
        /// Same as the two-part overload, plus the bearer part inside the same call control
        /// element.
        /// </summary>
        internal void Send(AdditionalCynotorVoipSignalingMessage M1, SimpleCallControlMessage M2, AdditionalCallControlVoipBearerMessage M3)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                VoipClientAndConnectionServerMessage.Instance.Clear();
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Message = M1;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieSimpleCallControlMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieSimpleCallControlMessage.Message = M2;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieAdditionalCallControlVoipBearerMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieAdditionalCallControlVoipBearerMessage.Message = M3;
                this.Send(VoipClientAndConnectionServerMessage.Instance);
            }
        }

        /// <summary>
        /// Sends a call control element whose only part is the signaling message.
        /// </summary>
        internal void Send(AdditionalCynotorVoipSignalingMessage Message)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                VoipClientAndConnectionServerMessage.Instance.Clear();
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Message = Message;
                this.Send(VoipClientAndConnectionServerMessage.Instance);
            }
        }

        internal void Send(Phone2PhoneMessage Message)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                VoipClientAndConnectionServerMessage.Instance.Clear();
                VoipClientAndConnectionServerMessage.Instance.iePhone2PhoneMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.iePhone2PhoneMessage.Message = Message;
                this.Send(VoipClientAndConnectionServerMessage.Instance);
            }
        }

        /// <summary>
        /// A GsmProxyMessage travels in the envelope's local access element.
        /// </summary>
        internal void Send(GsmProxyMessage Message)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                VoipClientAndConnectionServerMessage.Instance.Clear();
                VoipClientAndConnectionServerMessage.Instance.ieLocalAccessMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieLocalAccessMessage.Message = Message;
                this.Send(VoipClientAndConnectionServerMessage.Instance);
            }
        }

        internal void Send(SmsMessage Message)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                VoipClientAndConnectionServerMessage.Instance.Clear();
                VoipClientAndConnectionServerMessage.Instance.ieSmsMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.ieSmsMessage.Message = Message;
                this.Send(VoipClientAndConnectionServerMessage.Instance);
            }
        }

        internal void Send(PortalMessage Message)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                VoipClientAndConnectionServerMessage.Instance.Clear();
                VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Present = true;
                VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message = Message;
                this.Send(VoipClientAndConnectionServerMessage.Instance);
            }
        }

        /// <summary>
        /// Answers a server ack request with an envelope whose only content, besides the version
        /// stamp added by Send, is the ack response flag.
        /// </summary>
        internal void SendAckResponse()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                VoipClientAndConnectionServerMessage.Instance.Clear();
                VoipClientAndConnectionServerMessage.Instance.ieAckResponse.Present = true;
                this.Send(VoipClientAndConnectionServerMessage.Instance);
            }
        }

        /// <summary>
        /// Every outgoing envelope is stamped with the supported version range before encoding. The
        /// overloads only fill content and rely on this step for the version.
        /// </summary>
        internal void Send(VoipClientAndConnectionServerMessage message)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                message.ieVCCBVersion.Present = true;
                message.ieVCCBVersion.m_iVersionMax = Convert.ToInt32(vccb.EVCCBVersion.VersionMax);
                message.ieVCCBVersion.m_iVersionMin = Convert.ToInt32(vccb.EVCCBVersion.VersionMin);
                logtrace.TraceMultiLineFunctionParameter(0, "VoipClientAndConnectionServerMessage", message);
                message.Encode();
                // Only EncodedBufferSize bytes of the encoded buffer are sent, starting at offset
                // 0.
                this.Send(message.EncodedBuffer, message.EncodedBufferSize);
            }
        }

        /// <summary>
        /// Restarts the shared VTP timer with the 10 second delay. Its expiry comes back as
        /// RetestTimerExpired, which retries once no call is running.
        /// </summary>
        internal void StartConnectRetryWhenCallActiveTimer()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                timersv2.Start(Connection._VtpTryConnectRetryWhenCallTimeoutMs, this, null, out this._SystemReferenceVtpTimer);
            }
        }

        /// <summary>
        /// Schedules the next selector retest 30 seconds ahead. It writes the same field as the
        /// call-active retry timer.
        /// </summary>
        internal void StartConnectionSelectorTimer()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                timersv2.Start(Connection._VtpTryConnectTcpTimeoutMilliSeconds, this, null, out this._SystemReferenceVtpTimer);
            }
        }

        /// <summary>
        /// The 10000 ms delay is fixed here. Expiry is routed to ReconnectTimerExpired of the
        /// current state.
        /// </summary>
        internal void StartAutoReconnectTimer()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                timersv2.Start(10000U, this, null, out this._SystemReferenceReconnectTimer);
            }
        }

        /// <summary>
        /// Picks the first open transport in the order TCP, SSL, VTP. With none open it throws, so
        /// callers must send only while connected.
        /// </summary>
        private void Send(byte[] data, int dataSize)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                logtrace.TraceFunctionParameter(0, "datasize      ", dataSize);
                if (this._TcpConnection != null)
                {
                    logtrace.Trace("Via TCP");
                    cynotor.ng.connections.tcp.connection.Send(this._TcpConnection, data, 0, dataSize);
                    return;
                }
                if (this._SslConnection != null)
                {
                    logtrace.Trace("Via SSL");
                    cynotor.ng.connections.ssl.connection.Send(this._SslConnection, data, 0, dataSize);
                    return;
                }
                if (this._VtpConnection != null)
                {
                    logtrace.Trace("Via VTP");
                    cynotor.ng.connections.vtp.connectionserver.Send(this._VtpConnection, data, 0, dataSize);
                    return;
                }
                throw new Exception("No connection available to send to");
            }
        }

        /// <summary>
        /// Returns the VTP client handle, or null when no VTP client was started or it failed.
        /// </summary>
        public object GetVtpClient()
        {
            return this._VtpClient;
        }

        /// <summary>
        /// All transitions go through this setter, which logs old and new state and keeps the
        /// previous one.
        /// </summary>
        private Connection.State state
        {
            get
            {
                return this._State;
            }
            set
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    logtrace.TraceFunctionParameter(0, "Old state", this._State);
                    logtrace.TraceFunctionParameter(0, "New state", value);
                    this._previousState = this._State;
                    // Assigning the current state again throws. This is why, for example,
                    // StateTesting.Reconnect and StateConnecting.Reconnect leave the state
                    // untouched when they stay where they are.
                    if (this._State == value)
                    {
                        throw new Exception("Huh, a statechange without a change...");
                    }
                    this._State = value;
                    // Entering Connecting always sets the shared connection state, even when a
                    // caller already did.
                    if (this._State == Connection.StateConnecting.Instance)
                    {
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connecting;
                    }
                }
            }
        }

        /// <summary>
        /// The TCP connection handle is stored before the transition, so Send can use it as soon as
        /// ConnectedEvent handlers run.
        /// </summary>
        void Cynotor.Ng.Connections.Tcp.IClient.Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this._TcpConnection = systemReferenceConnection;
                this.state.Connected(this, Connection.ConnectionTypeEnum.Tcp);
                // Handing back this object makes the TCP library deliver Data and Stopped through
                // the IConnection implementation below.
                interfaceConnection = this;
                // The client phase is over, so the client handle is dropped and CancelConnect no
                // longer tries to cancel it.
                this._TcpClient = null;
            }
        }

        /// <summary>
        /// The handle is cleared before ConnectError, which may start another attempt that fills
        /// the field again.
        /// </summary>
        void Cynotor.Ng.Connections.Tcp.IClient.Failed(object systemReferenceClient, object clientReferenceSender, string description)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this._TcpClient = null;
                this.state.ConnectError(this, description);
            }
        }

        /// <summary>
        /// TCP and SSL connections both report received bytes here, because their Success callbacks
        /// return this object as the connection interface.
        /// </summary>
        void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this.state.Data(this, data, offset, count);
            }
        }

        /// <summary>
        /// Tells TCP from SSL by comparing handles. Each field is cleared before ConnectError so
        /// Send cannot use a closed connection. In StateConnected this tears everything down and
        /// raises DisconnectedEvent.
        /// </summary>
        void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                logtrace.TraceFunctionParameter(0, "bAbnormal", bAbnormal);
                logtrace.TraceFunctionParameter(0, "reason   ", abnormalReason);
                if (systemReference == this._TcpConnection)
                {
                    this._TcpConnection = null;
                    this.state.ConnectError(this, "Tcp connection was closed");
                }
                if (systemReference == this._SslConnection)
                {
                    this._SslConnection = null;
                    this.state.ConnectError(this, "Ssl connection was closed");
                }
            }
        }

        /// <summary>
        /// Mirrors the TCP Success path for SSL. The SSL handle is set first so Send works during
        /// ConnectedEvent.
        /// </summary>
        void Cynotor.Ng.Connections.Ssl.IClient.Success(object SystemReferenceClient, object ClientReferenceClient, object SystemReferenceConnection, out IConnection itfConnection, ref object ClientReferenceConnection)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this._SslConnection = SystemReferenceConnection;
                itfConnection = null;
                this.state.Connected(this, Connection.ConnectionTypeEnum.Ssl);
                // The connection interface is assigned only after the state transition has run.
                itfConnection = this;
                ClientReferenceConnection = null;
                this._SslClient = null;
            }
        }

        void Cynotor.Ng.Connections.Ssl.IClient.Failed(object systemReferenceClient, object clientReferenceClient, string description)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this._SslClient = null;
                this.state.ConnectError(this, description);
            }
        }

        /// <summary>
        /// The VTP tunnel is up but the server is not yet reached. This starts a connection server
        /// session over the client, using the custom address and port as they are, which may be
        /// null. The state changes only when IConnectionServer.Connected arrives.
        /// </summary>
        void Cynotor.Ng.Connections.Vtp.IClient.Connected(object systemReferenceClient, object clientReferenceClient)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                cynotor.ng.connections.vtp.connectionserver.Start(systemReferenceClient, this, null, out this._VtpConnection, Connection._CustomConnectionServerAddress, Connection._CustomConnectionServerPort);
            }
        }

        /// <summary>
        /// A VTP client failure is handled like a TCP or SSL connect failure: the handle is
        /// cleared, then the current state decides on a retry.
        /// </summary>
        void Cynotor.Ng.Connections.Vtp.IClient.Failed(object systemReferenceClient, object clientReferenceClient, string description)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this._VtpClient = null;
                this.state.ConnectError(this, description);
            }
        }

        /// <summary>
        /// Second step of a VTP connect. Only now does the machine see Connected with type Vtp.
        /// </summary>
        void Cynotor.Ng.Connections.Vtp.IConnectionServer.Connected(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this.state.Connected(this, Connection.ConnectionTypeEnum.Vtp);
            }
        }

        /// <summary>
        /// Received bytes from the VTP server session take the same path as TCP and SSL data.
        /// </summary>
        void Cynotor.Ng.Connections.Vtp.IConnectionServer.Data(object SystemReference, object ClientReference, byte[] Data, int Offset, int Count)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this.state.Data(this, Data, Offset, Count);
            }
        }

        /// <summary>
        /// Covers both a failed start and a later loss of the VTP server session. The current state
        /// handles it as a connection error.
        /// </summary>
        void Cynotor.Ng.Connections.Vtp.IConnectionServer.Failed(object SystemReference, object ClientReference, string reason)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this._VtpConnection = null;
                this.state.ConnectError(this, reason);
            }
        }

        /// <summary>
        /// One callback serves both timer fields, and each is checked independently by reference.
        /// </summary>
        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (SystemReference == this._SystemReferenceReconnectTimer)
                {
                    // The field is cleared before dispatch so the handler can start a new timer in
                    // the same field without it being overwritten afterwards.
                    this._SystemReferenceReconnectTimer = null;
                    this.state.ReconnectTimerExpired(this);
                }
                if (SystemReference == this._SystemReferenceVtpTimer)
                {
                    this._SystemReferenceVtpTimer = null;
                    this.state.RetestTimerExpired(this);
                }
            }
        }

        /// <summary>
        /// The selector handle is cleared before dispatch because the test is finished. A state may
        /// start a new test that refills the field.
        /// </summary>
        void IVtpConnectionSelector.IConnectionSelectorResult(object systemReference, object clientReference, VtpConnectionSelector.eResult result)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                this._SystemReferenceVtpSelector = null;
                this.state.TestingFinished(this, result);
            }
        }

        /// <summary>
        /// Answers the selector's availability query with whether any network interface is reported
        /// up.
        /// </summary>
        bool IVtpConnectionSelector.IConnectionsIsDataConnectionAvailable()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
        }

        /// <summary>
        /// Without the flag the selector gets no address (null and -1). With it, it gets the
        /// current server address and port, as used by RetestTimerExpired while connected.
        /// </summary>
        private void StartTesting(bool AlsoTestSslConnection = false)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (AlsoTestSslConnection)
                {
                    VtpConnectionSelector.Start(this, this, out this._SystemReferenceVtpSelector, Connection.ConnectionServerAddress, Connection.ConnectionServerPort);
                    return;
                }
                VtpConnectionSelector.Start(this, this, out this._SystemReferenceVtpSelector, null, -1);
            }
        }

        /// <summary>
        /// Stops the selector and any VTP timer and resets the retest count. Transports are not
        /// touched, because none are open while only testing.
        /// </summary>
        private void CancelTesting()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                VtpConnectionSelector.Cancel(ref this._SystemReferenceVtpSelector);
                if (this._SystemReferenceVtpTimer != null)
                {
                    timersv2.Cancel(ref this._SystemReferenceVtpTimer);
                }
                Connection._TestIfTcpPossibleCount = 0U;
            }
        }

        /// <summary>
        /// The transport is chosen from ConnectionType at call time. A change to _VtpSelectorChoice
        /// just before, as in the SSL fallback, switches the transport.
        /// </summary>
        private void BeginConnect()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                switch (Connection.ConnectionType)
                {
                    case Connection.ConnectionTypeEnum.Ssl:
                        // Incremented before starting, so the first attempt counts as 1. After
                        // three failures the counter reaches 3 and ConnectError switches to VTP.
                        this.SslConnectionAttempts++;
                        logtrace.Trace("Starting SSL connection");
                        cynotor.ng.connections.ssl.client.Start(this, null, out this._SslClient, Connection.ConnectionServerAddress, Connection.ConnectionServerPort, DataProtocol.Cynotor, true, "", "");
                        return;
                    case Connection.ConnectionTypeEnum.Tcp:
                        logtrace.Trace("Starting TCP connection");
                        cynotor.ng.connections.tcp.client.Start(this, null, out this._TcpClient, Connection.ConnectionServerAddress, Connection.ConnectionServerPort, DataProtocol.Cynotor, "");
                        return;
                    case Connection.ConnectionTypeEnum.Vtp:
                        logtrace.Trace("Starting VTP connection");
                        // A custom VTP proxy is passed to the client when set. Otherwise null is
                        // passed and the client works from the VTP settings alone.
                        if (Connection._CustomVTPProxy != null)
                        {
                            cynotor.ng.connections.vtp.client.Start(this, null, out this._VtpClient, vccb._iVtpSettings, Connection._CustomVTPProxy);
                            return;
                        }
                        cynotor.ng.connections.vtp.client.Start(this, null, out this._VtpClient, vccb._iVtpSettings, null);
                        return;
                    default:
                        // Only reachable through a ConnectionTypeEnum value outside Tcp, Ssl and
                        // Vtp.
                        throw new Exception("Unsupported ConnectionType used");
                }
            }
        }

        /// <summary>
        /// Aborts connect-phase work: pending client attempts, the VTP session, the selector and
        /// the VTP timer. The reconnect timer is left running.
        /// </summary>
        private void CancelConnect()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (this._SslClient != null)
                {
                    cynotor.ng.connections.ssl.client.Cancel(this._SslClient);
                    this._SslClient = null;
                }
                if (this._TcpClient != null)
                {
                    cynotor.ng.connections.tcp.client.Cancel(this._TcpClient);
                    this._TcpClient = null;
                }
                if (this._VtpClient != null)
                {
                    cynotor.ng.connections.vtp.client.Cancel(ref this._VtpClient);
                }
                if (this._VtpConnection != null)
                {
                    cynotor.ng.connections.vtp.connectionserver.Cancel(ref this._VtpConnection);
                }
                if (this._SystemReferenceVtpSelector != null)
                {
                    VtpConnectionSelector.Cancel(ref this._SystemReferenceVtpSelector);
                }
                if (this._SystemReferenceVtpTimer != null)
                {
                    // This cancel takes the reference by value, so the field is nulled explicitly
                    // on the next line.
                    timersv2.Cancel(this._SystemReferenceVtpTimer);
                }
                this._SystemReferenceVtpTimer = null;
                Connection._TestIfTcpPossibleCount = 0U;
            }
        }

        /// <summary>
        /// Tears down established TCP and SSL connections, the VTP client and session, the selector
        /// and both timers. It is used whenever a connected link is dropped or replaced.
        /// </summary>
        private void CancelEverything()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (this._SslConnection != null)
                {
                    cynotor.ng.connections.ssl.connection.Cancel(this._SslConnection);
                    this._SslConnection = null;
                    logtrace.Trace("ssl connection canceled");
                }
                if (this._TcpConnection != null)
                {
                    cynotor.ng.connections.tcp.connection.Cancel(this._TcpConnection);
                    this._TcpConnection = null;
                    logtrace.Trace("tcp connection canceled");
                }
                if (this._VtpClient != null)
                {
                    cynotor.ng.connections.vtp.client.Cancel(ref this._VtpClient);
                    logtrace.Trace("vtp client canceled");
                }
                if (this._VtpConnection != null)
                {
                    cynotor.ng.connections.vtp.connectionserver.Cancel(ref this._VtpConnection);
                    logtrace.Trace("vtp connection server session canceled");
                }
                if (this._SystemReferenceVtpSelector != null)
                {
                    VtpConnectionSelector.Cancel(ref this._SystemReferenceVtpSelector);
                }
                if (this._SystemReferenceVtpTimer != null)
                {
                    timersv2.Cancel(ref this._SystemReferenceVtpTimer);
                    logtrace.Trace("vtp retest timer canceled");
                }
                if (this._SystemReferenceReconnectTimer != null)
                {
                    timersv2.Cancel(ref this._SystemReferenceReconnectTimer);
                    logtrace.Trace("reconnect timer canceled");
                }
                Connection._TestIfTcpPossibleCount = 0U;
            }
        }

        /// <summary>
        /// Tcp is reachable only as a custom type. The selector yields only Ssl or Vtp.
        /// </summary>
        public enum ConnectionTypeEnum
        {
            Tcp,
            Ssl,
            Vtp
        }

        /// <summary>
        /// Carries the failure text to ConnectErrorEvent subscribers, for example "No internet
        /// connection available" when the selector finds no network.
        /// </summary>
        internal class ConnectErrorEventArgs : EventArgs
        {
            public ConnectErrorEventArgs(string socketerror)
            {
                this.SocketError = socketerror;
            }

            public string SocketError { get; private set; }
        }

        /// <summary>
        /// The base implementation throws for every event, so any event a state does not expect
        /// surfaces as InvalidOperationException instead of being ignored.
        /// </summary>
        private abstract class State
        {
            internal virtual void Start(Connection context)
            {
                throw new InvalidOperationException();
            }

            internal virtual void Cancel(Connection context)
            {
                throw new InvalidOperationException();
            }

            internal virtual void Reconnect(Connection context)
            {
                throw new InvalidOperationException();
            }

            internal virtual void Connected(Connection context, Connection.ConnectionTypeEnum connectionType)
            {
                throw new InvalidOperationException();
            }

            internal virtual void ConnectError(Connection context, string Description)
            {
                throw new InvalidOperationException();
            }

            internal virtual void Data(Connection context, byte[] Data, int Offset, int Count)
            {
                throw new InvalidOperationException();
            }

            internal virtual void ReconnectTimerExpired(Connection context)
            {
                throw new InvalidOperationException();
            }

            internal virtual void RetestTimerExpired(Connection context)
            {
                throw new InvalidOperationException();
            }

            internal virtual void TestingFinished(Connection context, VtpConnectionSelector.eResult testResult)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Idle state. Only Start, Reconnect and Cancel are accepted, so late transport data or
        /// timer expiries arriving here throw.
        /// </summary>
        private class StateNull : Connection.State
        {
            internal static Connection.StateNull Instance
            {
                get
                {
                    return Connection.StateNull._instance;
                }
            }

            internal override void Start(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // Without a custom type the selector decides between SSL and VTP first. With
                    // one, the connection is started directly.
                    if (!Connection._CustomConnectionType.HasValue)
                    {
                        context.StartTesting(false);
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Testing;
                        context.state = Connection.StateTesting.Instance;
                    }
                    else
                    {
                        context.BeginConnect();
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connecting;
                        context.state = Connection.StateConnecting.Instance;
                    }
                }
            }

            /// <summary>
            /// Reconnect and Cancel are harmless here, so SetConnectionParameters and Cancel may be
            /// called before Start.
            /// </summary>
            internal override void Reconnect(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    logtrace.Trace(0, "Do nothing in state null");
                }
            }

            internal override void Cancel(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    logtrace.Trace(0, "Do nothing in state null");
                }
            }

            public StateNull()
            {
            }

            private static readonly Connection.StateNull _instance = new Connection.StateNull();
        }

        /// <summary>
        /// Waits for the selector result. Start, transport callbacks and timers are not expected
        /// here and throw.
        /// </summary>
        private class StateTesting : Connection.State
        {
            internal static Connection.StateTesting Instance
            {
                get
                {
                    return Connection.StateTesting._instance;
                }
            }

            internal override void Reconnect(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // The running test is stopped first. Without a custom type a new test starts
                    // and the state stays Testing, because reassigning the same state would throw.
                    context.CancelTesting();
                    if (!Connection._CustomConnectionType.HasValue)
                    {
                        context.StartTesting(false);
                    }
                    else
                    {
                        context.BeginConnect();
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connecting;
                        context.state = Connection.StateConnecting.Instance;
                    }
                }
            }

            /// <summary>
            /// Only the selector and VTP timer exist while testing, so CancelTesting is enough
            /// before returning to Null.
            /// </summary>
            internal override void Cancel(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    context.CancelTesting();
                    vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Null;
                    context.state = Connection.StateNull.Instance;
                }
            }

            /// <summary>
            /// SSL and VTP results are stored so ConnectionType returns them, and then the connect
            /// starts at the bottom of the method. NOINTERNET forgets the choice and does not
            /// connect.
            /// </summary>
            internal override void TestingFinished(Connection context, VtpConnectionSelector.eResult testResult)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    switch (testResult)
                    {
                        case VtpConnectionSelector.eResult.SSL:
                            Connection._VtpSelectorChoice = new VtpConnectionSelector.eResult?(testResult);
                            break;
                        case VtpConnectionSelector.eResult.VTP:
                            Connection._VtpSelectorChoice = new VtpConnectionSelector.eResult?(testResult);
                            break;
                        case VtpConnectionSelector.eResult.NOINTERNET:
                            Connection._VtpSelectorChoice = null;
                            // With AutoReconnect, the 10 second timer is started and the state
                            // waits, and no error is raised. On expiry the selector runs again.
                            if (context.AutoReconnect)
                            {
                                context.StartAutoReconnectTimer();
                                context.state = Connection.StateWaiting.Instance;
                                return;
                            }
                            context.state = Connection.StateNull.Instance;
                            // The sender passed to the event is the state singleton, not the
                            // Connection.
                            if (context.ConnectErrorEvent != null)
                            {
                                context.ConnectErrorEvent(this, new Connection.ConnectErrorEventArgs("No internet connection available"));
                            }
                            return;
                    }
                    // Reached only for SSL and VTP. BeginConnect reads the choice stored just
                    // above through ConnectionType.
                    context.BeginConnect();
                    vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connecting;
                    context.state = Connection.StateConnecting.Instance;
                }
            }

            public StateTesting()
            {
            }

            private static readonly Connection.StateTesting _instance = new Connection.StateTesting();
        }

        /// <summary>
        /// A connect is in flight. Data is not expected and throws. A second Start is ignored.
        /// </summary>
        private class StateConnecting : Connection.State
        {
            internal static Connection.StateConnecting Instance
            {
                get
                {
                    return Connection.StateConnecting._instance;
                }
            }

            internal override void Start(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    logtrace.Trace("Do nothing, already connecting");
                }
            }

            internal override void Cancel(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // Aborts the pending attempt and any VTP session or timer before returning to
                    // idle.
                    context.CancelConnect();
                    vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Null;
                    context.state = Connection.StateNull.Instance;
                }
            }

            /// <summary>
            /// Drops the pending attempt and begins again. With a custom type the state remains
            /// Connecting, since reassigning the same state would throw.
            /// </summary>
            internal override void Reconnect(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    context.CancelConnect();
                    if (!Connection._CustomConnectionType.HasValue)
                    {
                        context.StartTesting(false);
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Testing;
                        context.state = Connection.StateTesting.Instance;
                    }
                    else
                    {
                        context.BeginConnect();
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connecting;
                    }
                }
            }

            /// <summary>
            /// Called by TCP and SSL Success and by the VTP server session Connected. The
            /// connection type argument is not used to pick the behaviour.
            /// </summary>
            internal override void Connected(Connection context, Connection.ConnectionTypeEnum connectionType)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // When the selector chose VTP, a 30 second retest is scheduled so the link can
                    // move to SSL later if the selector then prefers it.
                    if (Connection._VtpSelectorChoice.HasValue && Connection._VtpSelectorChoice.Value == VtpConnectionSelector.eResult.VTP)
                    {
                        context.StartConnectionSelectorTimer();
                    }
                    vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connected;
                    context.state = Connection.StateConnected.Instance;
                    // The state is already Connected when handlers run, so IsConnected is true
                    // inside them.
                    if (context.ConnectedEvent != null)
                    {
                        context.ConnectedEvent(this, new EventArgs());
                    }
                }
            }

            /// <summary>
            /// Order of decisions: AutoReconnect first, then the SSL retry budget, then VTP
            /// fallback, then giving up. Example with the selector on SSL and no AutoReconnect:
            /// attempts 1 and 2 fail and retry SSL; attempt 3 fails, 3 &lt; 3 is false, so VTP is
            /// tried; if VTP then fails, the error event is raised.
            /// </summary>
            internal override void ConnectError(Connection context, string Description)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // With AutoReconnect the SSL retry and VTP fallback below are skipped. The
                    // connect is retried after 10 seconds from StateWaiting.
                    if (context.AutoReconnect)
                    {
                        context.StartAutoReconnectTimer();
                        context.state = Connection.StateWaiting.Instance;
                        return;
                    }
                    if (context._SystemReferenceVtpSelector != null)
                    {
                        VtpConnectionSelector.Cancel(ref context._SystemReferenceVtpSelector);
                    }
                    // The retry and fallback apply only when the selector, not a custom setting,
                    // picked SSL.
                    if (!Connection._CustomConnectionType.HasValue && Connection._VtpSelectorChoice.HasValue && Connection._VtpSelectorChoice.Value == VtpConnectionSelector.eResult.SSL)
                    {
                        if (context.SslConnectionAttempts < Connection._MaxSslConnectionAttempts)
                        {
                            logtrace.Trace(0, "SSL connection attempt {0} failed, retrying", new object[]
                            {
                                context.SslConnectionAttempts
                            });
                            context.BeginConnect();
                            return;
                        }
                        logtrace.Trace(0, "SSL connection failed, trying VTP");
                        // Overwriting the stored choice makes ConnectionType return Vtp, so
                        // BeginConnect starts a VTP client. Because this choice is no longer SSL,
                        // the next failure falls through to the final branch.
                        Connection._VtpSelectorChoice = new VtpConnectionSelector.eResult?(VtpConnectionSelector.eResult.VTP);
                        context.BeginConnect();
                        return;
                    }
                    else
                    {
                        // Reached for a custom type, a failed VTP connect, or no selector choice.
                        // The machine returns to Null and reports the failing description.
                        logtrace.Trace(0, "All connection attempts failed");
                        context.state = Connection.StateNull.Instance;
                        if (context.ConnectErrorEvent != null)
                        {
                            context.ConnectErrorEvent(this, new Connection.ConnectErrorEventArgs(Description));
                        }
                    }
                }
            }

            public StateConnecting()
            {
            }

            private static readonly Connection.StateConnecting _instance = new Connection.StateConnecting();
        }

        /// <summary>
        /// The link is up. Start throws here, while data, errors, timers and retest results are
        /// handled.
        /// </summary>
        private class StateConnected : Connection.State
        {
            internal static Connection.StateConnected Instance
            {
                get
                {
                    return Connection.StateConnected._instance;
                }
            }

            internal override void Cancel(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    context.CancelEverything();
                    vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Null;
                    context.state = Connection.StateNull.Instance;
                }
            }

            /// <summary>
            /// Everything is torn down and a new attempt starts before DisconnectedEvent is raised,
            /// so handlers already see the Testing or Connecting state.
            /// </summary>
            internal override void Reconnect(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    context.CancelEverything();
                    if (!Connection._CustomConnectionType.HasValue)
                    {
                        context.StartTesting(false);
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Testing;
                        context.state = Connection.StateTesting.Instance;
                    }
                    else
                    {
                        context.BeginConnect();
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connecting;
                        context.state = Connection.StateConnecting.Instance;
                    }
                    if (context.DisconnectedEvent != null)
                    {
                        context.DisconnectedEvent(this, new EventArgs());
                    }
                }
            }

            /// <summary>
            /// Decodes into the shared message instance, handles portal and error server content,
            /// then answers an ack request if one is present. A buffer that fails to decode throws.
            /// </summary>
            internal override void Data(Connection context, byte[] Data, int Offset, int Count)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (VoipClientAndConnectionServerMessage.Instance.Decode(Data, Offset, Count))
                    {
                        logtrace.TraceMultiLineFunctionParameter(0, "VoipClientAndConnectionServerMessage", VoipClientAndConnectionServerMessage.Instance);
                        // The error server message is stored before dispatch and cleared after it,
                        // so it is available only while the handlers below run.
                        if (VoipClientAndConnectionServerMessage.Instance.ieErrorServerMessage.Present)
                        {
                            ErrorServerInfo.Instance.StoreErrorServerMessage(VoipClientAndConnectionServerMessage.Instance.ieErrorServerMessage.mMessage.Value);
                        }
                        if (VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Present)
                        {
                            if (VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.ieSessionId.Present)
                            {
                                Portal.Session session = null;
                                // Only sessions whose id was created by this side are looked up.
                                // Server-created ids are ignored, so such messages reach no
                                // session.
                                if (!VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.ieSessionId.m_bIdCreatedBySender)
                                {
                                    session = SessionList.Instance.Get(context, VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.ieSessionId.m_uiId);
                                }
                                else
                                {
                                    logtrace.Trace(0, "Ignore inbound sessions");
                                }
                                // Messages for unknown sessions, or without a message type, are
                                // dropped without an error.
                                if (session != null && VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.ieMessageType.Present)
                                {
                                    switch (VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.ieMessageType.m_eMessageType.Value)
                                    {
                                        // Failed and Stopped notify the session and then remove it
                                        // from the list, so later messages with that id find no
                                        // session.
                                        case PortalMessage.MessageType.EMessageType.Failed:
                                            if (VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.ieFailDescription.Present)
                                            {
                                                session._Interface.ISessionFailed(session, session._ClientReference, VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.ieFailDescription.m_sDescription.Value);
                                            }
                                            else
                                            {
                                                session._Interface.ISessionFailed(session, session._ClientReference, "No description received");
                                            }
                                            SessionList.Instance.Remove(session);
                                            break;
                                        case PortalMessage.MessageType.EMessageType.Stopped:
                                            if (VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.iePayload.Present)
                                            {
                                                session._Interface.ISessionStopped(session, session._ClientReference, VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.iePayload.Data);
                                            }
                                            else
                                            {
                                                session._Interface.ISessionStopped(session, session._ClientReference, null);
                                            }
                                            SessionList.Instance.Remove(session);
                                            break;
                                        case PortalMessage.MessageType.EMessageType.Message:
                                            if (VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.iePayload.Present)
                                            {
                                                session._Interface.ISessionMessage(session, session._ClientReference, VoipClientAndConnectionServerMessage.Instance.iePortalMessage.Message.Value.iePayload.Data);
                                                break;
                                            }
                                            // A Message type without payload throws out of Data.
                                            throw new Exception("No endpoint message");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Portal messages never reach MessageEvent. All other envelopes go to
                            // its handlers, which receive the shared instance itself.
                            if (context.MessageEvent != null)
                            {
                                MessageEventArgs e = new MessageEventArgs(VoipClientAndConnectionServerMessage.Instance);
                                context.MessageEvent(this, e);
                            }
                        }
                        ErrorServerInfo.Instance.ClearErrorServerMessage();
                        // This reads the shared instance after handlers have run. A Send from a
                        // handler clears and refills that same instance before this check.
                        if (VoipClientAndConnectionServerMessage.Instance.ieAckRequest.Present)
                        {
                            logtrace.Trace("Ack request received... answer it");
                            context.SendAckResponse();
                        }
                        return;
                    }
                    // A decode failure propagates out of the transport's data callback.
                    throw new Exception("Unable to decode message");
                }
            }

            /// <summary>
            /// Any transport loss while connected drops all resources and returns to idle. There is
            /// no automatic retry here, even with AutoReconnect.
            /// </summary>
            internal override void ConnectError(Connection context, string Description)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    context.CancelEverything();
                    vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Null;
                    context.state = Connection.StateNull.Instance;
                    if (context.DisconnectedEvent != null)
                    {
                        context.DisconnectedEvent(this, new EventArgs());
                    }
                }
            }

            /// <summary>
            /// Retests only when no call is running. Passing true gives the selector the server
            /// address and port so it can also try SSL. Otherwise the check is retried in 10
            /// seconds.
            /// </summary>
            internal override void RetestTimerExpired(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (Session.Call.Voip.NumberOfStartedCalls == 0)
                    {
                        context.StartTesting(true);
                        return;
                    }
                    logtrace.Trace("Calls busy, do not start a test restest in a few moments");
                    context.StartConnectRetryWhenCallActiveTimer();
                }
            }

            /// <summary>
            /// Handles selector results that arrive while already connected, which come from the
            /// periodic retests.
            /// </summary>
            internal override void TestingFinished(Connection context, VtpConnectionSelector.eResult testResult)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // Example: the first VTP result makes the count 1, 1 < 2 holds, so another
                    // retest is scheduled; the second makes it 2 and retesting stops.
                    Connection._TestIfTcpPossibleCount += 1U;
                    switch (testResult)
                    {
                        case VtpConnectionSelector.eResult.SSL:
                            {
                                Connection._VtpSelectorChoice = new VtpConnectionSelector.eResult?(testResult);
                                // Switching to SSL is done only with no call running, because it
                                // drops the current link. With calls active the check is retried
                                // in 10 seconds, and that expiry re-runs the selector.
                                if (Session.Call.Voip.NumberOfStartedCalls == 0)
                                {
                                    context.CancelEverything();
                                    context.BeginConnect();
                                    vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connecting;
                                    context.state = Connection.StateConnecting.Instance;
                                    if (context.DisconnectedEvent != null)
                                    {
                                        context.DisconnectedEvent(this, new EventArgs());
                                    }
                                }
                                else
                                {
                                    context.StartConnectRetryWhenCallActiveTimer();
                                }
                                break;
                            }
                        // The link stays on VTP. Another retest is scheduled only while the round
                        // count is below _VtpTryConnectTcpMaxRetries.
                        case VtpConnectionSelector.eResult.VTP:
                            {
                                logtrace.Trace("Already connected to VTP, no need to reconnect");
                                if (Connection._TestIfTcpPossibleCount < Connection._VtpTryConnectTcpMaxRetries)
                                {
                                    context.StartConnectionSelectorTimer();
                                    return;
                                }
                                break;
                            }
                        // Any other result, such as NOINTERNET, keeps the current link and
                        // schedules nothing.
                        default:
                            return;
                    }
                }
            }

            /// <summary>
            /// Rebuilds the link with the current ConnectionType when no call is running. With
            /// calls active the retry goes through the shared VTP timer, so its expiry arrives as
            /// RetestTimerExpired.
            /// </summary>
            internal override void ReconnectTimerExpired(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (Session.Call.Voip.NumberOfStartedCalls == 0)
                    {
                        context.CancelEverything();
                        context.BeginConnect();
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connecting;
                        context.state = Connection.StateConnecting.Instance;
                        if (context.DisconnectedEvent != null)
                        {
                            context.DisconnectedEvent(this, new EventArgs());
                        }
                    }
                    else
                    {
                        context.StartConnectRetryWhenCallActiveTimer();
                    }
                }
            }

            public StateConnected()
            {
            }

            private static readonly Connection.StateConnected _instance = new Connection.StateConnected();
        }

        /// <summary>
        /// Waits for the 10 second reconnect timer after a failure or missing network. Data,
        /// connect results and selector results are not expected here and throw.
        /// </summary>
        private class StateWaiting : Connection.State
        {
            internal static Connection.StateWaiting Instance
            {
                get
                {
                    return Connection.StateWaiting._instance;
                }
            }

            /// <summary>
            /// Both timers are cancelled by value, so their fields are nulled explicitly below
            /// before returning to Null.
            /// </summary>
            internal override void Cancel(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (context._SystemReferenceReconnectTimer != null)
                    {
                        timersv2.Cancel(context._SystemReferenceReconnectTimer);
                    }
                    if (context._SystemReferenceVtpTimer != null)
                    {
                        timersv2.Cancel(context._SystemReferenceVtpTimer);
                    }
                    Connection._TestIfTcpPossibleCount = 0U;
                    context._SystemReferenceReconnectTimer = null;
                    context._SystemReferenceVtpTimer = null;
                    context.state = Connection.StateNull.Instance;
                }
            }

            /// <summary>
            /// Without a custom type the selector runs again before any connect. Otherwise the
            /// configured transport is started directly.
            /// </summary>
            internal override void ReconnectTimerExpired(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!Connection._CustomConnectionType.HasValue)
                    {
                        context.StartTesting(false);
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Testing;
                        context.state = Connection.StateTesting.Instance;
                    }
                    else
                    {
                        context.BeginConnect();
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connecting;
                        context.state = Connection.StateConnecting.Instance;
                    }
                }
            }

            /// <summary>
            /// Skips the rest of the wait. Timers are cancelled and the retest count is reset
            /// before starting over exactly as on timer expiry.
            /// </summary>
            internal override void Reconnect(Connection context)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (context._SystemReferenceReconnectTimer != null)
                    {
                        timersv2.Cancel(context._SystemReferenceReconnectTimer);
                    }
                    if (context._SystemReferenceVtpTimer != null)
                    {
                        timersv2.Cancel(context._SystemReferenceVtpTimer);
                    }
                    Connection._TestIfTcpPossibleCount = 0U;
                    context._SystemReferenceReconnectTimer = null;
                    context._SystemReferenceVtpTimer = null;
                    if (!Connection._CustomConnectionType.HasValue)
                    {
                        context.StartTesting(false);
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Testing;
                        context.state = Connection.StateTesting.Instance;
                    }
                    else
                    {
                        context.BeginConnect();
                        vccb.state.ConnectionState = Cynotor.Vccb.State.ConnectionStateEnum.Connecting;
                        context.state = Connection.StateConnecting.Instance;
                    }
                }
            }

            public StateWaiting()
            {
            }

            private static readonly Connection.StateWaiting _instance = new Connection.StateWaiting();
        }

        /// <summary>
        /// Signature of ConnectErrorEvent. Callers in this class pass the current state object as
        /// sender.
        /// </summary>
        internal delegate void ConnectErrorEventHandler(object sender, Connection.ConnectErrorEventArgs e);
    }
}
