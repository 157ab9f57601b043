/*
 * Runs one client connection to a VTP proxy through a state machine. The class owns the SSL
 * connection, the client protocol, proxy selection and an emergency proxy retriever. It passes
 * connection, PAS, timer, echo and retriever events to the current State object, and before each
 * such call it points the state's Context at this instance. Channel sessions are kept in a
 * dictionary keyed by ChannelInfo and are removed when they are refused, fail or end. An echo
 * probe stamps each request with its send time and collects round-trip samples. It then judges the
 * proxy by the standard deviation, the average and the largest round trip, each against a
 * configurable, clamped limit.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Ng.Connections.Vtp.proxy.normal;
using Cynotor.Ng.Connections.Vtp.proxy.emergency;
using Cynotor.Ng.Connections.Vtp.proxy.enforced;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.Sessions;
using Cynotor.Ng.Connections.Vtp.Private.Statistics;
using static cynotor.ng;

namespace Cynotor.Ng.Connections.Vtp.Private
{
    /// <summary>
    /// Implements ITimers so timer expiries arrive at ITimers.Expired, and IProxyRetrieverInterface
    /// so emergency-proxy results arrive at Success and Finished. The proxy being connected to or
    /// used is held in CurrentProxy.
    /// </summary>
    public class VtpPrivate : ITimers, IVtpSession, IProxyRetrieverInterface
    {
        /// <summary>
        /// Each MIN/DEF/MAX triple bounds one probe setting read through
        /// ProxySelection.getClientSetting. DEF applies when the setting is absent, and the value,
        /// default or configured, is then clamped into [MIN, MAX]. Example for the delay limit: a
        /// setting of 5 becomes 10, 30000 becomes 20000, and no setting gives 750.
        /// </summary>
        private const int MIN_PROXY_PROBE_MAX_ALLOWED_DELAY_MS = 10;
        private const int DEF_PROXY_PROBE_MAX_ALLOWED_DELAY_MS = 750;
        private const int MAX_PROXY_PROBE_MAX_ALLOWED_DELAY_MS = 20000;

        /// <summary>
        /// Bounds for the largest single round trip that isEchoResponseWithinLimit accepts; the
        /// limit is compared with maxRoundTrip.
        /// </summary>
        private const int MIN_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS = 20;
        private const int DEF_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS = 1000;
        private const int MAX_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS = 20000;

        /// <summary>
        /// Bounds for how many echo requests one probe sends; sendEchoRequest stops restarting the
        /// echo timer once echoCounter reaches the clamped count.
        /// </summary>
        private const int MIN_PROXY_NUMBER_OF_PROBE_PACKETS = 1;
        private const int DEF_PROXY_NUMBER_OF_PROBE_PACKETS = 50;
        private const int MAX_PROXY_NUMBER_OF_PROBE_PACKETS = 3000;

        /// <summary>
        /// The minimum of 9 matches the bytes sendEchoRequest always fills: one counter byte plus
        /// an 8-byte timestamp. The maximum equals the buffer size that sendEchoRequest allocates,
        /// so the requested payload length never exceeds that buffer.
        /// </summary>
        private const int MIN_PROXY_PROBE_PAYLOAD_BYTES = 9;
        private const int DEF_PROXY_PROBE_PAYLOAD_BYTES = 36;
        private const int MAX_PROXY_PROBE_PAYLOAD_BYTES = 1024;

        /// <summary>
        /// Deviation factors in thousandths, so 250 means 0.25. isEchoResponseWithinLimit picks one
        /// by average round trip: under 150 uses SUB150, under 300 uses SUB300, otherwise DEFAULT.
        /// Lower averages therefore get a larger relative allowance.
        /// </summary>
        private const int PROXY_DEVIATION_FACTOR_DEFAULT = 250;
        private const int PROXY_DEVIATION_FACTOR_SUB300 = 375;
        private const int PROXY_DEVIATION_FACTOR_SUB150 = 500;

        /// <summary>
        /// Limit for pasSessionRetryCount, which only start() sets back to zero.
        /// </summary>
        private const int MAX_PAS_SESSION_RETRIES = 3;

        /// <summary>
        /// Durations handed to timersv2.Start by the matching start methods; each expiry comes back
        /// through ITimers.Expired.
        /// </summary>
        private const int CONNECT_RESULT_TIMEOUT = 10000;
        private const int SESSION_RETRY_TIMEOUT = 5000;
        private const int PAS_RESPONSE_TIMEOUT = 5000;
        private const int IDLE_REPORT_TIMEOUT = 10;
        private const int ECHO_TIMEOUT = 20;

        /// <summary>
        /// Created in the constructor with this instance passed in; its SystemReferenceConnection
        /// handle is the value given to every protocol transmit and decode call in this class.
        /// </summary>
        SslConnection _SslConnection;
        /// <summary>
        /// The owner's callback interface and its opaque token. cancel() sets both to null, and
        /// every call to _VtpItf in this class is guarded by a null check.
        /// </summary>
        IClient _VtpItf;
        ISettings _Setting;
        object _ClientReference;
        public VtpClientProtocol VtpClientProtocol { get; private set; }

        /// <summary>
        /// Proxy given to the constructor and passed unchanged to the state on every start().
        /// </summary>
        string _ManualSetVtpProxy = null;
        /// <summary>
        /// Set by notifyProxyConnect and cleared by a connect error or by a disconnect after a
        /// notified connect.
        /// </summary>
        bool _ConnectNotified = false;

        #region Private data
        // Current state.
        State _State = null;

        // Current proxy.
        public Cynotor.Ng.Connections.Vtp.proxy.VtpSettings.Proxy CurrentProxy { get; private set; }

        /// <summary>
        /// Used here for DNS lookups, storing PAS replies, marking a proxy usable and reading probe
        /// settings; createPasSession hands the same object to the PasSession.
        /// </summary>
        public ProxySelection ProxySelection { get; private set; }

        // Timers used by this class.
        object _SystemReferenceConnectTimer = null;
        /// <summary>
        /// Timer handles returned by timersv2.Start; null means not running. ITimers.Expired
        /// identifies the firing timer by comparing the reference it receives with each of these
        /// fields.
        /// </summary>
        object _SystemReferencePasResponseTimer = null;
        object _SystemReferenceIdleReportTimer = null;
        object _SystemReferenceSessionRetryTimer = null;
        object _SystemReferenceEchoTimer = null;

        /// <summary>
        /// Handle of the emergency-proxy retrieval; while it is null, StartGettingEmergencyProxy
        /// starts a new retrieval instead of asking for another attempt.
        /// </summary>
        public object ProxyRetrieverSystemReference = null;
        public ProxyRetriever ProxyRetriever { get; private set; }

        /// <summary>
        /// Exposes the current SSL connection handle, the same value used for protocol calls here.
        /// </summary>
        public object ConnectionReference
        {
            get { return _SslConnection.SystemReferenceConnection; }
        }

        // Dictionary of VTP session objects indexed by channel information.
        private Dictionary<ChannelInfo, VtpSession> _VtpSessions = new Dictionary<ChannelInfo, VtpSession>();

        // PAS session.
        private PasSession pasSession = null;
        /// <summary>
        /// True until start() and again after cancel(). sslError uses it to decide whether a
        /// failure outside the connecting states is still reported as a disconnect.
        /// </summary>
        private Boolean _Stopped = true;

        // Counter for PAS retry sessions.
        private int pasSessionRetryCount = 0;

        // Preferred WAN id received at connect time
        private int _PreferredWan = -1;

        /// <summary>
        /// Probe state, reset by beginEchoTest. echoCounter counts requests sent in this probe, and
        /// numberOfProbePackets and probePayload hold the clamped settings. totalRoundTrip sums and
        /// maxRoundTrip tracks the largest round trip in milliseconds, over timed replies only.
        /// </summary>
        private int echoCounter = 0;
        private int numberOfProbePackets = 0;
        private int probePayload = 0;
        private int totalRoundTrip = 0;
        private int maxRoundTrip = 0;

        /// <summary>
        /// One timed echo reply: the counter byte taken from the reply (0 to 255) and the send and
        /// receive times as milliseconds since 1970 from DateTime.Now. Both times come from the
        /// same local clock, so their difference is the round trip whatever the time zone.
        /// </summary>
        private struct TPacketTimes
        {
            public Int32 iPacketNr;
            public UInt64 ulSendTime;
            public UInt64 ulRecvTime;
        }

        /// <summary>
        /// Replies in arrival order; isEchoResponseWithinLimit reads them by index starting at 0.
        /// </summary>
        private List<TPacketTimes> PacketTimes = new List<TPacketTimes>();
        #endregion // Private data

        #region Helper methods
        /// <summary>
        /// Stores the caller's references and builds the owned helpers. The state machine starts in
        /// StateIdle with no current proxy, and the constructor itself opens no connection.
        /// </summary>
        internal VtpPrivate(IClient vtpItf, ISettings iSetting, string vtpProxy, object clientReference)
        {
            // Every method wraps its body in a using scope from CLogTrace.FwFunctionEntry so the
            // call is traced.
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {

            _ManualSetVtpProxy = vtpProxy;
            _ClientReference = clientReference;
            _Setting = iSetting;
            _VtpItf = vtpItf;
            _SslConnection = new SslConnection(this);
            VtpClientProtocol = new VtpClientProtocol(this);
            ProxySelection = new ProxySelection(iSetting);
            ProxyRetriever = new ProxyRetriever();
            // Set up state.
            _State = StateIdle.Instance;
            
            CurrentProxy = null;
            }
        }

        /// <summary>
        /// True only while the current state is StateProxyOperational; any other state, including
        /// the connecting states, gives false.
        /// </summary>
        internal
        bool IsConnected
        {
            get {
                using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                    if (_State == StateProxyOperational.Instance)
                    {
                        logtrace.FwTrace(Activity.Vtp, "yes");
                        return true;
                    }
            
                    logtrace.FwTrace(Activity.Vtp, "no");
                    return false;
                }
            }
        }   
        /// <summary>
        /// Clears _Stopped and the PAS retry count so checkRetryPasSession grants a fresh set of
        /// retries, then lets the current state begin with the manual proxy.
        /// </summary>
        public
        void start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                this._Stopped = false;
                pasSessionRetryCount = 0;
                // State objects come from static Instance properties, so Context is pointed at
                // this object before each call. Every call into _State in this class repeats this
                // step.
                _State.Context = this;
                _State.start(_ManualSetVtpProxy);
            }
        }

        /// <summary>
        /// Detaches the owner first, so any notify method run while the state cancels, or
        /// afterwards, skips the IClient callback. _Stopped is set only after the state has handled
        /// cancel.
        /// </summary>
        public
        void cancel() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _ClientReference = null;
                _VtpItf = null;
                _State.Context = this;
                _State.cancel();
                _Stopped = true;
            }
        }
        #endregion // Helper methods

        #region Proxy Selection methods
        public VtpSettings.Dns getDnsRecord(string host) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) return ProxySelection.getDnsRecord(host);
        }

        /// <summary>
        /// Only resets ProxySelection's proxy search; no state, timer or connection is touched.
        /// </summary>
        public void stopCompleted() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) ProxySelection.proxySearchReset();
        }
        #endregion // Methods for proxy selection.

        #region Methods for SSL connection handling
        /// <summary>
        /// Records the proxy as CurrentProxy before connecting, so statistics reports and
        /// notifyProxyUsable refer to it. It always returns true and does not wait for or reflect
        /// the connection outcome.
        /// </summary>
        public bool tryConnectToProxy(VtpSettings.Proxy proxy)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Proxy = {0}", proxy);

                CurrentProxy = proxy;
                _SslConnection.connect(proxy);
                return true;
            }
        }

        /// <summary>
        /// The reason is only traced; the connection is closed through disconnect(false) and the
        /// state is not called here.
        /// </summary>
        public void disconnectFromProxy(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Reason = {0}", reason);
                _SslConnection.disconnect(false);
            }
        }

        /// <summary>
        /// Sends the client identification, with application version and name, on the new
        /// connection before the state is told it is connected.
        /// </summary>
        public void sslConnected()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                VtpClientProtocol.txIdentify(_SslConnection.SystemReferenceConnection, ApplicationMajorVersion, ApplicationMinorVersion, ApplicationBuildNumber, ApplicationName + " WP/WinRt");
                _State.Context = this;
                _State.connected();
            }
        }

        /// <summary>
        /// Drops every session entry without calling the sessions, then resets the protocol. The
        /// state hears of it only when it is not idle and SignalState is true, always with code 0.
        /// </summary>
        public void sslDisconnected(bool SignalState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _VtpSessions.Clear();
                VtpClientProtocol.proxyConnectionLost();
                
                if ((_State != StateIdle.Instance) && SignalState)
                {
                    _State.Context = this;
                    _State.disconnected(0, "Disconnected");
                }
            }
        }

        /// <summary>
        /// Incoming bytes go to the protocol decoder, not to the state.
        /// </summary>
        public void sslData(byte[] buffer, int length) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                VtpClientProtocol.rxDecodeFromProxy(_SslConnection.SystemReferenceConnection, buffer, length);
            }
        }

        /// <summary>
        /// Clears sessions and the protocol as sslDisconnected does. In the three connecting states
        /// the error counts as a connect failure; in any other state it counts as a disconnect,
        /// unless stopped. Both cases pass code -1 and the SSL error text.
        /// </summary>
        public void sslError(string error) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Error = {0}", error);

                _VtpSessions.Clear();
                VtpClientProtocol.proxyConnectionLost();
                if (_State == StateProxyConnecting.Instance || _State == StateEmergencyConnecting.Instance || _State == StateEnforcedConnecting.Instance)
                {
                    _State.Context = this;
                    _State.connectError(-1, error);
                }
                else if (!_Stopped)
                {
                    _State.Context = this;
                    _State.disconnected(-1, error);
                }
            }
        }

        /// <summary>
        /// An exception thrown by the state is caught and logged together with the state name
        /// instead of reaching the caller.
        /// </summary>
        public void noMoreActiveSessions()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                try
                {
                    _State.Context = this;
                    _State.noMoreActiveSessions();
                }
                catch (Exception e)
                {
                    logtrace.Log("[{0}] Illegal State ({1})", e.Message, _State.Name);
                }
            }
        }

        /// <summary>
        /// Used by the connect-error and disconnect notifications: resets the SSL connection and
        /// the echo counter and drops the PAS session reference. Probe settings, stored packet
        /// times and the PAS retry count are left unchanged.
        /// </summary>
        private void reset()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _SslConnection.reset();

                // Reset protocol.
                echoCounter = 0;
                pasSession = null;
            }
        }

        #endregion // Methods for SSL connection handling

        /// <summary>
        /// Asks the protocol rather than counting _VtpSessions, so the answer follows the
        /// protocol's own session bookkeeping.
        /// </summary>
        public bool areThereSessionsActive()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) return VtpClientProtocol.sessionsActive();
        }

        // The following methods are used to notify the state machine about 
        // connect success and failure, or if the proxy disconnects.
        #region Notify about proxy connection states

        public void notifyProxyConnect()
        {
            // _ConnectNotified is set even when no owner is attached, so a later disconnect is
            // treated as following a connect.
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_VtpItf != null)
                {
                    _VtpItf.Connected(this, _ClientReference);
                }
                _ConnectNotified = true;
            }
        }

        /// <summary>
        /// Resets connection state before telling the owner, then marks the connection as not
        /// notified.
        /// </summary>
        public void notifyProxyConnectError(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Reason = {0}", reason);
                reset();
                if (_VtpItf != null)
                {
                    _VtpItf.Failed(this, _ClientReference, reason);
                }
                _ConnectNotified = false;
            }
        }
        /// <summary>
        /// Tells ProxySelection that CurrentProxy looks usable; CurrentProxy is passed as it
        /// stands.
        /// </summary>
        public void notifyProxyUsable()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                ProxySelection.proxyAppearsUsable(CurrentProxy);
            }
        }

        /// <summary>
        /// Both branches report Failed with the reason to an attached owner. The only difference is
        /// that after a notified connect the flag is cleared.
        /// </summary>
        public void notifyProxyDisconnected(string reason) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Reason = {0}", reason);
                reset();
                if (_ConnectNotified)
                {
                    if (_VtpItf != null)
                    {
                        _VtpItf.Failed(this, _ClientReference, reason);
                    }
                    _ConnectNotified = false;
                }
                else
                {
                    if (_VtpItf != null)
                    {
                        _VtpItf.Failed(this, _ClientReference, reason);
                    }
                }
            }
        }
        #endregion // Notify about proxy connection states

        // The following methods are used to notify the state machine about requests from the proxy.
        #region Requests from proxy
        public void notifyShutdownRequested()
        {
            // Only traces the call; no field, state or owner is touched.
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this));
        }
        /// <summary>
        /// Only traces the call; the preferred WAN value itself is stored by
        /// reportPreferredWanUpdate.
        /// </summary>
        public void notifyPreferredWan()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this));
        }
        #endregion // Requests from proxy

        #region Notifications from the proxy ol helper methods
        /// <summary>
        /// Reports a failed connection for CurrentProxy, whose integer Address is formatted by
        /// IpAddress.IntToString. CurrentProxy must be set, since this and the other report methods
        /// dereference it.
        /// </summary>
        public void reportConnectError(string additionalInfo)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "AdditionalInfo = {0}", additionalInfo);
                ProxyStatistics.Instance.ReportConnectionFailed(IpAddress.IntToString(CurrentProxy.Address), CurrentProxy.ServiceName, additionalInfo, -1);
            }
        }
        /// <summary>
        /// The statistics text joins the current state's name and the extra info: state name A with
        /// info B gives "A (B)".
        /// </summary>
        public void reportDisconnectDuringPas(string additionalInfo)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "AdditionalInfo = {0}", additionalInfo);
                ProxyStatistics.Instance.ReportDisconnectedInPasSession(IpAddress.IntToString(CurrentProxy.Address), CurrentProxy.ServiceName, string.Format("{0} ({1})", _State.Name, additionalInfo), -1);
            }
        }
        /// <summary>
        /// Includes the probe's packet count and payload size as they stand, which are the values
        /// from the last beginEchoTest.
        /// </summary>
        public void reportDisconnectDuringProbe(string additionalInfo)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "AdditionalInfo = {0}", additionalInfo);
                ProxyStatistics.Instance.ReportDisconnectedWhileProbing(IpAddress.IntToString(CurrentProxy.Address), CurrentProxy.ServiceName, additionalInfo, numberOfProbePackets, probePayload, -1);
            }
        }
        /// <summary>
        /// Only traces the call; nothing is reported to statistics.
        /// </summary>
        public void reportDisconnectOnBehalfOfClient()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this));
        }
        /// <summary>
        /// Records in statistics that CurrentProxy is connected as an emergency proxy.
        /// </summary>
        public void reportEmergencyOperational()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                ProxyStatistics.Instance.ReportConnectedEmergency(IpAddress.IntToString(CurrentProxy.Address), CurrentProxy.ServiceName);
            }
        }
        /// <summary>
        /// Only stores the value; no state or owner is notified.
        /// </summary>
        public void reportPreferredWanUpdate(int preferredWan)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "PreferredWan = {0}", preferredWan);
                _PreferredWan = preferredWan;
            }
        }
        /// <summary>
        /// Forwards a shutdown request from the proxy to the current state.
        /// </summary>
        public void reportShutdownRequested()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _State.Context = this;
                _State.shutdownRequestFromProxy();
            }
        }
        #endregion // Notifications from the proxy ol helper methods

        #region Methods for PAS session handling
        /// <summary>
        /// Replaces any previous pasSession with a new one, passing this instance for both callback
        /// parameters along with ProxySelection. The result is whatever createVtpSession returns.
        /// </summary>
        public bool createPasSession()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                pasSession = new PasSession(this, this, ProxySelection);
                return pasSession.createVtpSession(null, null);
            }
        }

        /// <summary>
        /// The PAS connect outcomes (connected, refused, failed) go to the state unchanged.
        /// </summary>
        public void pasConnected()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _State.Context = this;
                _State.pasConnected();
            }
        }

        public void pasConnectRefused()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _State.Context = this;
                _State.pasConnectRefused();
            }
        }

        public void pasConnectFailed(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _State.Context = this;
                _State.pasConnectError(reason);
            }
        }
        /// <summary>
        /// pasSession is dereferenced, so createPasSession must have run and neither reset nor
        /// vtpSessionEnded may have cleared it since. The request carries the device id from
        /// settings, the application version and name, and CurrentProxy.
        /// </summary>
        public void sendPasRequest()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) pasSession.sendPasInfoRequest(_Setting.GetDeviceId(), ApplicationMajorVersion, ApplicationMinorVersion, ApplicationBuildNumber, ApplicationName + " WP/WinRT", CurrentProxy);
        }
        /// <summary>
        /// The rejection reason is traced and then handed to the state.
        /// </summary>
        public void pasReject(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Reason = {0}", reason);
                _State.Context = this;
                _State.pasReject(reason);
            }
        }
        public void pasResponse(PasClientMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _State.Context = this;
                _State.pasResponse(message);
            }
        }
        /// <summary>
        /// Stores the PAS reply in ProxySelection without involving the state.
        /// </summary>
        public void savePasResponse(PasClientMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) ProxySelection.savePasResponse(message);
        }
        /// <summary>
        /// Asks the PAS session to end; the reference itself is cleared later by vtpSessionEnded or
        /// reset, not here.
        /// </summary>
        public void disconnectPasSession() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (pasSession != null)
                {
                    pasSession.disconnectVtpSession();
                }
                else
                {
                    logtrace.Log("There is no active PAS session");
                }
            }
        }

        public bool checkRetryPasSession()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                ++pasSessionRetryCount;
                logtrace.FwTrace(Activity.Vtp, "Retry count = {0} (Max {1})", pasSessionRetryCount, MAX_PAS_SESSION_RETRIES);

                // The counter is incremented before the comparison and is reset only by start().
                // With a maximum of 3, the first two calls return true and every later call
                // returns false.
                if (pasSessionRetryCount < MAX_PAS_SESSION_RETRIES)
                {
                    return true;
                }

                return false;
            }
        }

        #endregion // Methods for PAS session handling

        #region Methods for VTP session handling

        /// <summary>
        /// Dictionary.Add throws ArgumentException if a session is already stored for this channel,
        /// so a channel must be removed before it can be reused.
        /// </summary>
        public void vtpSessionCreated(ChannelInfo channel, VtpSession session)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
        
                logtrace.FwTrace(Activity.Vtp, "Channel = {0}", channel.Channel);
                logtrace.FwTrace(Activity.Vtp, "Type    = {0}", channel.Type);
                _VtpSessions.Add(channel, session);
            }
        }

        /// <summary>
        /// The entry stays after the connect; only refusal, failure or an end removes it.
        /// </summary>
        public void vtpSessionConnected(ChannelInfo channel)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Channel = {0}", channel.Channel);
                
                if (_VtpSessions.ContainsKey(channel))
                {
                    _VtpSessions[channel].vtpSessionConnected();
                }
                else
                {
                    logtrace.Log("Connected session on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// Notifies the session of the refusal, then removes its entry; a channel with no entry is
        /// only logged.
        /// </summary>
        public void vtpSessionRefused(ChannelInfo channel)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Channel   = {0}", channel.Channel);

                if (_VtpSessions.ContainsKey(channel))
                {
                    VtpSession session = _VtpSessions[channel];

                    session.vtpSessionConnectRefused();
                    _VtpSessions.Remove(channel);

                    logtrace.FwTrace(Activity.Vtp, "{0} active sessions remaining", _VtpSessions.Count);
                }
                else
                {
                    logtrace.Log("Action on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// Works like a refusal, but the session receives the reason text; errorCode is only
        /// traced.
        /// </summary>
        public void vtpSessionConnectFailed(ChannelInfo channel, int errorCode, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Channel   = {0}", channel.Channel);
                logtrace.FwTrace(Activity.Vtp, "ErrorCode = {0}", errorCode);
                logtrace.FwTrace(Activity.Vtp, "Reason    = {0}", reason);

                if (_VtpSessions.ContainsKey(channel))
                {
                    VtpSession session = _VtpSessions[channel];
                    session.vtpSessionConnectError(reason);
                    _VtpSessions.Remove(channel);

                    logtrace.FwTrace(Activity.Vtp, "{0} active sessions remaining", _VtpSessions.Count);
                }
                else
                {
                    logtrace.Log("Action on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// Forwards raw data to the channel's session; data on a channel with no entry is logged
        /// and dropped.
        /// </summary>
        public void sessionData(ChannelInfo channel, byte[] buffer, int length)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Channel = {0}", channel.Channel);
                if (_VtpSessions.ContainsKey(channel))
                {
                    VtpSession session = _VtpSessions[channel];
                    session.handleData(buffer, length);
                }
                else
                {
                    logtrace.Log("Data on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// Only channels of the two RTP types are looked up; data on any other type is ignored
        /// without a log.
        /// </summary>
        public void vtpSessionRtpData(ChannelInfo channel, byte[] buffer, int offset, int length, short sequenceNumber, int timestamp)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (channel.Type == ChannelInfo.ChannelTypeEnum.TYPE_RTP || channel.Type == ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD)
                {
                    if (_VtpSessions.ContainsKey(channel))
                    {
                        VtpSession session = _VtpSessions[channel];
                        session.handleRtpData(buffer, offset, length, sequenceNumber, timestamp);
                    }
                    else
                    {
                        logtrace.FwTrace(Activity.Vtp, "Channel = {0}", channel.Channel);
                        logtrace.Log("Data on channel without a session", channel.Channel);
                    }
                }
            }
        }

        /// <summary>
        /// Only traces the channel; the session entry is kept.
        /// </summary>
        public void vtpSessionStopRequest(ChannelInfo channel)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) logtrace.FwTrace(Activity.Vtp, "Channel = {0}", channel.Channel);

        }

        /// <summary>
        /// The session is told it ended and is then removed from the dictionary.
        /// </summary>
        public void vtpSessionEndedFromProxy(ChannelInfo channel, int reasoncode, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Channel = {0}", channel.Channel);
                if (_VtpSessions.ContainsKey(channel))
                {
                    VtpSession session = _VtpSessions[channel];

                    // If the reason code is 0, set reason to empty.
                    if (reasoncode == 0)
                    {
                        session.vtpSessionEnded("");
                    }
                    else
                    {
                        session.vtpSessionEnded(reason);
                    }
                    _VtpSessions.Remove(channel);

                    logtrace.FwTrace(Activity.Vtp, "{0} active sessions remaining", _VtpSessions.Count);
                }
                else
                {
                    logtrace.Log("Ended session on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// Unlike vtpSessionEndedFromProxy, the session object itself is not called. If it is the
        /// PAS session, the state is told before pasSession is cleared, so the state can still
        /// reach the reference while handling it.
        /// </summary>
        public void vtpSessionEnded(ChannelInfo channel, string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "Channel = {0}", channel.Channel);
                
                if (_VtpSessions.ContainsKey(channel))
                {
                    VtpSession session = _VtpSessions[channel];
                    
                    if (session == pasSession)
                    {
                        _State.Context = this;
                        _State.pasSessionEnded();
                        pasSession = null;
                    }
                    _VtpSessions.Remove(channel);

                    logtrace.FwTrace(Activity.Vtp, "{0} active sessions remaining", _VtpSessions.Count);
                }
                else
                {
                    logtrace.Log("Ended session on channel {0} without a session", channel.Channel);
                }
            }
        }
        #endregion // Methods for VTP session handling

        #region Methods for echo signal
        /// <summary>
        /// Switches state without setting Context and without calling any method on the new state.
        /// </summary>
        public void setState(State state)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "(VTP) Switch state: {0} -> {1}", _State.Name, state.Name);
                _State = state;
            }
        }
        #region Methods for control signalling
        /// <summary>
        /// Must run before a probe: clears stored replies, counters and round-trip totals, then
        /// reads payload size and packet count, falling back to defaults before clamping. For
        /// example, Proxy_NrOfProbePackets 0 becomes 1 and 5000 becomes 3000. A non-numeric setting
        /// makes int.Parse throw FormatException.
        /// </summary>
        public void beginEchoTest()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                PacketTimes.Clear();
                echoCounter = 0;
                numberOfProbePackets = DEF_PROXY_NUMBER_OF_PROBE_PACKETS;
                probePayload = DEF_PROXY_PROBE_PAYLOAD_BYTES;
                totalRoundTrip = 0;
                maxRoundTrip = 0;

                string sProbePayload = ProxySelection.getClientSetting("Proxy_ProbePayloadBytes");
                if (sProbePayload != null)
                {
                    probePayload = int.Parse(sProbePayload);
                }
                // Example: a setting of 5 becomes 9, 2000 becomes 1024, and no setting gives 36.
                probePayload = Math.Min(MAX_PROXY_PROBE_PAYLOAD_BYTES, Math.Max(MIN_PROXY_PROBE_PAYLOAD_BYTES, probePayload));

                logtrace.FwTrace(Activity.Vtp, "Probe PayloadBytes = {0}", probePayload);

                string sNumberOfProbePackets = ProxySelection.getClientSetting("Proxy_NrOfProbePackets");
                if (sNumberOfProbePackets != null)
                {
                    numberOfProbePackets = int.Parse(sNumberOfProbePackets);
                }
                numberOfProbePackets = Math.Min(MAX_PROXY_NUMBER_OF_PROBE_PACKETS, Math.Max(MIN_PROXY_NUMBER_OF_PROBE_PACKETS, numberOfProbePackets));

                logtrace.FwTrace(Activity.Vtp, "Probe number of packets = {0}", numberOfProbePackets);
            }

        }

        /// <summary>
        /// Builds one request. Byte 0 holds the low 8 bits of echoCounter after the increment, so
        /// the 300th request carries 44. Bytes 1 to 8 hold the current time in big-endian
        /// milliseconds, and probePayload is passed as the length.
        /// </summary>
        public void sendEchoRequest()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                byte[] pktData = new byte[MAX_PROXY_PROBE_PAYLOAD_BYTES];

                echoCounter++;
                pktData[0] = (byte)echoCounter;

                // DateTime.Now is local time, so this counts local milliseconds since 1970; only
                // differences taken on the same clock are used.
                Int64 iTimestamp = (Int64)(DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds;
                pktData[1] = (byte)((iTimestamp >> 56) & 0xFF);
                pktData[2] = (byte)((iTimestamp >> 48) & 0xFF);
                pktData[3] = (byte)((iTimestamp >> 40) & 0xFF);
                pktData[4] = (byte)((iTimestamp >> 32) & 0xFF);
                pktData[5] = (byte)((iTimestamp >> 24) & 0xFF);
                pktData[6] = (byte)((iTimestamp >> 16) & 0xFF);
                pktData[7] = (byte)((iTimestamp >> 8) & 0xFF);
                pktData[8] = (byte)((iTimestamp >> 0) & 0xFF);

                logtrace.FwTrace(Activity.Vtp, "EchoCounter: {0}", echoCounter);
                VtpClientProtocol.txEchoRequest(_SslConnection.SystemReferenceConnection, pktData, probePayload);

                // The echo timer is restarted only while more requests remain; with 50 packets,
                // the 50th send starts no timer.
                if (echoCounter < numberOfProbePackets)
                {
                    startEchoTimer();
                }
            }

        }

        /// <summary>
        /// Replies shorter than 1 byte are dropped without telling the state. Replies of 1 to 8
        /// bytes carry no full timestamp, so they are not timed but are still passed on to the
        /// state.
        /// </summary>
        public void echoDataResponse(byte[] payload, int length)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (length < 1)
                {
                    return;
                }

                logtrace.FwTrace(Activity.Vtp, "Frame:     {0}", payload[0]);
                if (length >= 9)
                {
                    // Rebuilds the big-endian timestamp written by sendEchoRequest. Subtracting it
                    // from the current time gives the round trip in milliseconds, since both
                    // readings come from the local clock.
                    int index = payload[0];
                    Int64 iSendTimestamp = (((Int64)payload[1] & 0xFF) << 56) |
                                           (((Int64)payload[2] & 0xFF) << 48) |
                                           (((Int64)payload[3] & 0xFF) << 40) |
                                           (((Int64)payload[4] & 0xFF) << 32) |
                                           (((Int64)payload[5] & 0xFF) << 24) |
                                           (((Int64)payload[6] & 0xFF) << 16) |
                                           (((int)payload[7] & 0xFF) << 8) |
                                           (((int)payload[8] & 0xFF) << 0);

                    Int64 iRecvTimestamp = (Int64)(DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds;

                    TPacketTimes pkt;
                    pkt.iPacketNr = index;
                    pkt.ulSendTime = (ulong)iSendTimestamp;
                    pkt.ulRecvTime = (ulong)iRecvTimestamp;

                    PacketTimes.Add(pkt);
                    logtrace.FwTrace(Activity.Vtp, "RoundTrip: {0}", (iRecvTimestamp - iSendTimestamp));

                    // The 64-bit difference is cast to int for the sum and the maximum.
                    totalRoundTrip += (int)(iRecvTimestamp - iSendTimestamp);
                    maxRoundTrip = (int)Math.Max(maxRoundTrip, (iRecvTimestamp - iSendTimestamp));
                }

                _State.Context = this;
                // payload[0] is the wrapped 8-bit counter, so isLastEchoResponse restores the
                // full packet number from echoCounter before comparing.
                _State.echoResponse(payload[0]); // only the index is used in echoResponse
            }
        }

        public bool isLastEchoResponse(int packetNumber)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                logtrace.FwTrace(Activity.Vtp, "PacketNumber = {0}", packetNumber);
                // The index is wrapped to 8 bits on the wire; restore it relative to echoCounter.
                packetNumber = echoCounter - ((echoCounter - packetNumber) & 0xFF);
                // Example: echoCounter 300 with byte 40 gives 300 - (260 & 0xFF) = 296, while byte
                // 44 gives 300. With 50 packets and no wrap, the reply carrying 50 is the last.
                if (packetNumber >= numberOfProbePackets)
                {
                    return true;
                }
                return false;
            }
        }

        /* Evaluate echo responses */
        public bool isEchoResponseWithinLimit()
        {
            // Returns true only if three checks all pass: the standard deviation of round trips,
            // the average round trip against the delay limit, and the largest round trip against
            // the round-trip limit. Both outcomes are reported to ProxyStatistics.
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                // Round-trip limit: default 1000, replaced by Proxy_ProbeMaxAllowedRoundtripMs
                // when set, and clamped to 20..20000.
                int nMaxAllowedRoundTrip = DEF_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS;
                string sMaxAllowedRoundTrip = ProxySelection.getClientSetting("Proxy_ProbeMaxAllowedRoundtripMs");
                if (sMaxAllowedRoundTrip != null)
                {
                    nMaxAllowedRoundTrip = int.Parse(sMaxAllowedRoundTrip);
                    sMaxAllowedRoundTrip = null;
                }
                nMaxAllowedRoundTrip = Math.Min(MAX_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS, Math.Max(MIN_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS, nMaxAllowedRoundTrip));
                logtrace.FwTrace(Activity.Vtp, "Limit max allowed roundtrip = {0}ms", nMaxAllowedRoundTrip);

                // Average-delay limit: default 750, replaced by Proxy_ProbeMaxAllowedDelayMs when
                // set, and clamped to 10..20000.
                int nMaxAllowedDelay = DEF_PROXY_PROBE_MAX_ALLOWED_DELAY_MS;
                string sMaxAllowedDelay = ProxySelection.getClientSetting("Proxy_ProbeMaxAllowedDelayMs");
                if (sMaxAllowedDelay != null)
                {
                    nMaxAllowedDelay = int.Parse(sMaxAllowedDelay);
                    sMaxAllowedDelay = null;
                }
                nMaxAllowedDelay = Math.Min(MAX_PROXY_PROBE_MAX_ALLOWED_DELAY_MS, Math.Max(MIN_PROXY_PROBE_MAX_ALLOWED_DELAY_MS, nMaxAllowedDelay));
                logtrace.FwTrace(Activity.Vtp, "Limit max allowed delay = {0}ms", nMaxAllowedDelay);

                double dDelayStdDevValue = 0.0;
                double dMaxAllowedStdDelayMsec = 0.0;
                double dDelayAverageValue = 0.0;

                // Each deviation factor starts from its constant, is replaced by the plain setting
                // if present, and then by the _User setting if present, so the user value wins.
                // Settings are in thousandths, so 400 becomes 0.4; these factors are not clamped.
                double dDeviationFactorSub150 = PROXY_DEVIATION_FACTOR_SUB150 / 1000.0;
                string sDeviationFactorSub150 = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorSub150");
                if (sDeviationFactorSub150 != null)
                {
                    dDeviationFactorSub150 = double.Parse(sDeviationFactorSub150) / 1000.0;
                }

                string sUserSetting_DeviationFactorSub150 = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorSub150_User");
                if (sUserSetting_DeviationFactorSub150 != null)
                {
                    dDeviationFactorSub150 = double.Parse(sUserSetting_DeviationFactorSub150) / 1000.0;
                }

                double dDeviationFactorSub300 = PROXY_DEVIATION_FACTOR_SUB300 / 1000.0;
                string sDeviationFactorSub300 = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorSub300");
                if (sDeviationFactorSub300 != null)
                {
                    dDeviationFactorSub300 = double.Parse(sDeviationFactorSub300) / 1000.0;
                }

                string sUserSetting_DeviationFactorSub300 = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorSub300_User");
                if (sUserSetting_DeviationFactorSub300 != null)
                {
                    dDeviationFactorSub300 = double.Parse(sUserSetting_DeviationFactorSub300) / 1000.0;
                }

                double dDeviationFactorDefault = PROXY_DEVIATION_FACTOR_DEFAULT / 1000.0;
                string sDeviationFactorDefault = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorDefault");
                if (sDeviationFactorDefault != null)
                {
                    dDeviationFactorDefault = double.Parse(sDeviationFactorDefault) / 1000.0;
                }

                string sUserSetting_DeviationFactorDefault = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorDefault_User");
                if (sUserSetting_DeviationFactorDefault != null)
                {
                    dDeviationFactorDefault = double.Parse(sUserSetting_DeviationFactorDefault) / 1000.0;
                }

                int nPossibleSamples = numberOfProbePackets - 1; // first sample is always lost

                // Evaluate standard deviation
                if (numberOfProbePackets > 2)
                {
                    // A standard deviation is computed only with more than two packets. Otherwise
                    // both deviation values stay 0, and the deviation check below passes because 0
                    // is not greater than 0.
                    ulong nRoundtripTimeSum = 0;

                    // Sums the first nPossibleSamples stored replies in arrival order, which need
                    // not be the replies with the lowest packet numbers.
                    for (int i = 0; i < nPossibleSamples; ++i)
                    {
                        nRoundtripTimeSum += (PacketTimes[i].ulRecvTime - PacketTimes[i].ulSendTime);
                    }

                    dDelayAverageValue = ((((double)nRoundtripTimeSum) / ((double)nPossibleSamples)));

                    double pow = 0.0;
                    for (int i = 0; i < nPossibleSamples; ++i)
                    {
                        // Squared distances from the average are summed here; the variance below
                        // divides by n - 1.
                        uint delay = (uint)(PacketTimes[i].ulRecvTime - PacketTimes[i].ulSendTime);
                        double val = delay - dDelayAverageValue;
                        pow += Math.Pow(val, 2.0);
                    }

                    double dMaxAllowedDeviationFactor;

                    // choose max allowed deviation factor
                    if (dDelayAverageValue < 150)
                    {
                        // Example: an average of 100 ms selects the SUB150 factor, 0.5 by default.
                        dMaxAllowedDeviationFactor = dDeviationFactorSub150;
                    }
                    else if (dDelayAverageValue < 300)
                    {
                        dMaxAllowedDeviationFactor = dDeviationFactorSub300;
                    }
                    else
                    {
                        dMaxAllowedDeviationFactor = dDeviationFactorDefault;
                    }

                    // The limit is the average times the chosen factor, at least 35, then doubled.
                    // Example: average 100 with factor 0.5 gives max(50, 35) = 50, doubled to 100.
                    // Average 400 with 0.25 gives 100, doubled to 200.
                    dDelayStdDevValue = Math.Sqrt(pow / (nPossibleSamples - 1));
                    dMaxAllowedStdDelayMsec = Math.Max(dDelayAverageValue * dMaxAllowedDeviationFactor, 35);

                    // Just for testing 'old' Echo impl. WiFi decreasing bandWidthb
                    // when sending many packages simultaneously
                    dMaxAllowedStdDelayMsec = dMaxAllowedStdDelayMsec * 2;

                    logtrace.FwTrace(Activity.Vtp, "* Delay Std dev: {0}, Average: {1}, AllowedDev: {2}", dDelayStdDevValue, dDelayAverageValue, dMaxAllowedStdDelayMsec);
                }

                // Logging only: prints the send and receive intervals between consecutive replies
                // and each round trip. It covers indices 1 up to 99 or nPossibleSamples - 1,
                // whichever is lower.
                TPacketTimes prevPkt = PacketTimes[0];

                // log first 100 packets
                for (int i = 1; i < nPossibleSamples && i < 100; ++i)
                {
                    UInt64 roundTripTimeSample = (PacketTimes[i].ulRecvTime - PacketTimes[i].ulSendTime);  // first sample is always lost
                    logtrace.FwTrace(Activity.Vtp, "[{0:2}] = Send Interval: {1:3}ms, Recv Interval: {2:3}ms, Delay: {3:3}ms", i, (PacketTimes[i].ulSendTime - prevPkt.ulSendTime), (PacketTimes[i].ulRecvTime - prevPkt.ulRecvTime), roundTripTimeSample);
                    prevPkt = PacketTimes[i];
                }

                // All three checks are evaluated and logged; any one exceeded limit fails the
                // probe.
                bool bLimitsExceeded = false;

                if (dDelayStdDevValue > dMaxAllowedStdDelayMsec)
                {
                    logtrace.FwTrace(Activity.Vtp, "Delay standard deviation: {0} ms is higher than {1} ms limit", dDelayStdDevValue, dMaxAllowedStdDelayMsec);
                    bLimitsExceeded = true;
                }
                else
                {
                    logtrace.FwTrace(Activity.Vtp, "Delay standard deviation: {0} ms is lower than {1} ms limit", dDelayStdDevValue, dMaxAllowedStdDelayMsec);
                }

                // totalRoundTrip is the sum of all round trips measured, so it is divided by the
                // number of stored replies and the average is compared against the limit.
                if (totalRoundTrip / PacketTimes.Count > nMaxAllowedDelay)
                {
                    logtrace.FwTrace(Activity.Vtp, "Measured delay: {0}ms is higher than allowed", totalRoundTrip);
                    bLimitsExceeded = true;
                }
                else
                {
                    logtrace.FwTrace(Activity.Vtp, "Measured delay: {0}ms is lower than limit", totalRoundTrip);
                }

                // Unlike the deviation check, this check and the average check use every timed
                // reply. The average uses integer division, so a total of 1503 over 2 replies
                // gives 751, which exceeds the default limit of 750.
                if (maxRoundTrip > nMaxAllowedRoundTrip)
                {
                    logtrace.FwTrace(Activity.Vtp, "Measured roundtrip: {0}ms is higher than allowed", maxRoundTrip);
                    bLimitsExceeded = true;
                }
                else
                {
                    logtrace.FwTrace(Activity.Vtp, "Measured roundtrip: {0}ms is lower than limit", maxRoundTrip);
                }

                // Pass and fail reports carry the same figures, including the limits used and the
                // computed average and deviation.
                if (!bLimitsExceeded)
                {
                    ProxyStatistics.Instance.ReportPassedProbe(IpAddress.IntToString(CurrentProxy.Address), CurrentProxy.ServiceName, numberOfProbePackets, probePayload, nMaxAllowedRoundTrip, nMaxAllowedDelay, maxRoundTrip, totalRoundTrip, dDelayAverageValue, dDelayStdDevValue);
                }
                else
                {

                    ProxyStatistics.Instance.ReportFailedProbe(IpAddress.IntToString(CurrentProxy.Address), CurrentProxy.ServiceName, numberOfProbePackets, probePayload, nMaxAllowedRoundTrip, nMaxAllowedDelay, maxRoundTrip, totalRoundTrip, dDelayAverageValue, dDelayStdDevValue);
                }

                return !bLimitsExceeded;
            }
        }
        #endregion // Methods for control signalling
        #endregion // Methods for echo signal

        #region Room for timers
        /// <summary>
        /// Starting a timer overwrites its handle without cancelling an earlier one. Each stop
        /// method cancels and clears only a handle that is not null.
        /// </summary>
        public void startConnectTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) timersv2.Start(CONNECT_RESULT_TIMEOUT, this, null, out _SystemReferenceConnectTimer);
        }

        public void stopConnectTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_SystemReferenceConnectTimer != null)
                {
                    timersv2.Cancel(_SystemReferenceConnectTimer);
                    _SystemReferenceConnectTimer = null;
                }
            }
        }

        /// <summary>
        /// The reason parameter is not passed on; the expiry handler supplies its own text.
        /// </summary>
        public void startIdleReportTimer(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) timersv2.Start(IDLE_REPORT_TIMEOUT, this, null, out _SystemReferenceIdleReportTimer);
        }

        public void stopIdleReportTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_SystemReferenceIdleReportTimer != null)
                {
                    timersv2.Cancel(_SystemReferenceIdleReportTimer);
                    _SystemReferenceIdleReportTimer = null;
                }
            }
        }

        public void startPasResponseTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) timersv2.Start(PAS_RESPONSE_TIMEOUT, this, null, out _SystemReferencePasResponseTimer);
        }

        public void stopPasResponseTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_SystemReferencePasResponseTimer != null)
                {
                    timersv2.Cancel(_SystemReferencePasResponseTimer);
                    _SystemReferencePasResponseTimer = null;
                }
            }
        }

        public void startSessionRetryTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) timersv2.Start(SESSION_RETRY_TIMEOUT, this, null, out _SystemReferenceSessionRetryTimer);
        }

        public void stopSessionRetryTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_SystemReferenceSessionRetryTimer != null)
                {
                    timersv2.Cancel(_SystemReferenceSessionRetryTimer);
                    _SystemReferenceSessionRetryTimer = null;
                }
            }
        }

        public void startEchoTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) timersv2.Start(ECHO_TIMEOUT, this, null, out _SystemReferenceEchoTimer);
        }

        public void stopEchoTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_SystemReferenceEchoTimer != null)
                {
                    timersv2.Cancel(_SystemReferenceEchoTimer);
                    _SystemReferenceEchoTimer = null;
                }
            }
        }

        #endregion
        #region ITimers interface

        // Handler for when a timer expires.
        void ITimers.Expired(Object systemReference, Object clientReference)
        {
            // Each handle is cleared before the state handles the expiry. Stopping that timer
            // afterwards then does nothing, and a handler that restarts it keeps the new handle.
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (systemReference == _SystemReferenceConnectTimer)
                {
                    logtrace.FwTrace(Activity.Vtp, "ConnectTimer fired");
                    _SystemReferenceConnectTimer = null;
                    _State.Context = this;
                    _State.connectTimerFired();
                }
                else if (systemReference == _SystemReferenceIdleReportTimer)
                {
                    logtrace.FwTrace(Activity.Vtp, "IdleReportTimer fired");
                    _SystemReferenceIdleReportTimer = null;
                    _State.Context = this;
                    // The idle-report expiry always passes the fixed reason "No internet",
                    // whatever reason startIdleReportTimer was given.
                    _State.idleReportTimerFired("No internet");
                }
                else if (systemReference == _SystemReferencePasResponseTimer)
                {
                    logtrace.FwTrace(Activity.Vtp, "PasResponseTimer fired");
                    _SystemReferencePasResponseTimer = null;
                    _State.Context = this;
                    _State.pasResponseTimerFired();
                }
                else if (systemReference == _SystemReferenceSessionRetryTimer)
                {
                    _SystemReferenceSessionRetryTimer = null;
                    _State.Context = this;
                    _State.sessionRetryTimerFired();
                }

                else if (systemReference == _SystemReferenceEchoTimer)
                {
                    logtrace.FwTrace(Activity.Vtp, "EchoTimer fired");
                    _SystemReferenceEchoTimer = null;
                    _State.Context = this;
                    _State.echoTimerFired();
                }
                else
                {
                    // An expiry whose reference matches none of the stored handles is only logged.
                    logtrace.Log("Unknown timer fired");
                }
            }
        }
        #endregion

        #region Emergency Proxy retriever 
        /// <summary>
        /// The first call starts the retriever and stores its handle. Later calls, while the handle
        /// is still set, ask for the next attempt instead of starting anew.
        /// </summary>
        internal void StartGettingEmergencyProxy() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (ProxyRetrieverSystemReference == null) ProxyRetriever.Start(this, null, out ProxyRetrieverSystemReference, _Setting);
                else ProxyRetriever.StartNextAttempt(ProxyRetrieverSystemReference);
            }
        }
        internal void CancelGettingEmergencyProxy() {
            // The handle is passed by ref, so Cancel can update the stored value.
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) ProxyRetriever.Cancel(ref ProxyRetrieverSystemReference);
        }
        /// <summary>
        /// A retrieved proxy goes straight to the state; CurrentProxy is not set here.
        /// </summary>
        void IProxyRetrieverInterface.Success(object systemReference, object clientReference, VtpSettings.Proxy proxy) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _State.Context = this;
                _State.EmergencyProxyRetrieved(proxy);
            }
        }

        /// <summary>
        /// Forwards the end of retrieval to the state; ProxyRetrieverSystemReference is not changed
        /// here.
        /// </summary>
        void IProxyRetrieverInterface.Finished(object systemReference, object clientReference) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _State.Context = this;
                _State.EmergencyProxyRetrieveFinished();
            }
        }
        #endregion // Emergency Proxy retriever 
    }
}
