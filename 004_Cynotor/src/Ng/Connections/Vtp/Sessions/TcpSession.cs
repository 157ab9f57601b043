/*
 * Base for raw TCP connections tunnelled through a VTP TCP proxy. createSession opens a channel to
 * the "vtptcpproxy" DNS endpoint. Once that channel is up, a CmdCreateConnection message asks the
 * proxy for a raw socket to the address and port given at construction. Proxy notifications
 * decoded in handleData drive _connected and the four abstract tcpSession callbacks, while write
 * and disconnect send CmdWriteData and CmdCloseConnection. _connected makes the connected and
 * disconnected callbacks fire only on a change of state.
 */
namespace Cynotor.Ng.Connections.Vtp.Sessions{
    using Cynotor.Ng.LogTrace;
    using Cynotor.Ng.Connections.Vtp.Private;
    using Cynotor.Ng.Connections.Vtp.messages;
    using Cynotor.Ng.Connections.Vtp.proxy;

    public abstract class TcpSession : VtpSession {
        /// <summary>
        /// True from the proxy's NotifyConnected until a close, an end or an error. It keeps
        /// tcpSessionConnected and tcpSessionDisconnected from firing twice.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// Target of the tunnelled connection, which is sent to the proxy; it is not the proxy's
        /// own endpoint.
        /// </summary>
        private string address;
        private int port;

        private VtpPrivate vtpPrivate;

        /// <summary>
        /// Separate objects are used for sending and decoding, so an incoming message does not
        /// alter an outgoing one.
        /// </summary>
        private readonly VtpTcpProxyMessage txMessage = new VtpTcpProxyMessage();
        private readonly VtpTcpProxyMessage rxMessage = new VtpTcpProxyMessage();

        protected TcpSession(VtpPrivate vtpPrivate, string address, int port, bool encryptionRequired)
            : base(vtpPrivate, null, encryptionRequired) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                this._connected = false;
                this.address = address;
                this.port = port;

                this.vtpPrivate = vtpPrivate;
            }
        }

        protected override ChannelInfo createSession(string endpointAddress, int? endpointPort) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                VtpSettings.Dns record = vtpPrivate.getDnsRecord("vtptcpproxy");

            // The endpoint arguments are ignored. Without the DNS record or its endpoint, no
            // channel is started and null is returned.
            if (record != null) {
                    VtpSettings.Dns.EndPoint endpoint = record.Endpoint;

                    if (endpoint != null) {
                        return this.VtpClientProtocol.txSessionStart(
                                ConnectionReference, IpAddress.IntToString(endpoint.Address), endpoint.Port, ChannelInfo.ChannelTypeEnum.TYPE_TCP);
                    }
                }

                return null;
            }
        }

        public override void vtpSessionConnected() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                // A VTP channel that is up is not yet a TCP connection; tcpSessionConnected waits
                // for the proxy's NotifyConnected.
                txMessage.Clear();

                txMessage.ieMessageType.Present = true;
                txMessage.ieMessageType.m_eMessageType = VtpTcpProxyMessage.MessageType.EMessageType.CmdCreateConnection;

                txMessage.ieCreateConnection.Present = true;
                txMessage.ieCreateConnection.address = address;
                txMessage.ieCreateConnection.port = port;
                txMessage.ieCreateConnection.m_eConnectionType = VtpTcpProxyMessage.CreateConnection.ConnectionType.RawSocket;

                sendMessage(txMessage);
            }
        }

        public override void vtpSessionConnectError(string error) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                // The error is reported even if the session never connected, and _connected is
                // reset afterwards.
                tcpSessionConnectError(error);
                _connected = false;
            }
        }

        public void vtpSessionDisconnected() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                // Only a session that reached the connected state gets tcpSessionDisconnected.
                if (_connected) tcpSessionDisconnected();
                _connected = false;
            }
        }

        public override void vtpSessionEnded(string reason) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_connected) tcpSessionDisconnected();
                _connected = false;
            }
        }

        /// <summary>
        /// The setter changes the flag without firing any callback, which decides whether the next
        /// connected or disconnected notification is reported.
        /// </summary>
        public bool Connected {
            get { return _connected; }
            set { _connected = value; }
        }

        public override void handleData(byte[] buffer, int length) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                cynotor.ng.logtrace.Trace("Length = {0}", length);
                // A failed decode is dropped silently. A message with a missing IE is logged and
                // ignored.
                if (rxMessage.Decode(buffer, length)) {
                    cynotor.ng.logtrace.Trace("Received VtpTcpProxyMessage:\n{0}", rxMessage.ToString());

                    if (rxMessage.ieMessageType.Present) {
                        switch (rxMessage.ieMessageType.m_eMessageType.Value) {
                        case VtpTcpProxyMessage.MessageType.EMessageType.NotifyConnected:
                            // Example: two NotifyConnected messages in a row call
                            // tcpSessionConnected once.
                            if (!_connected) tcpSessionConnected();
                            _connected = true;
                            break;

                        case VtpTcpProxyMessage.MessageType.EMessageType.NotifyConnectError:
                            // The subclass receives an empty string here, because the notification
                            // is handled without any error text.
                            tcpSessionConnectError("");
                            _connected = false;
                            break;

                        case VtpTcpProxyMessage.MessageType.EMessageType.NotifyClosed:
                            if (_connected) tcpSessionDisconnected();
                            _connected = false;
                            break;

                        case VtpTcpProxyMessage.MessageType.EMessageType.NotifyReceivedData:
                            if (rxMessage.ieData.Present) {
                                // The data buffer is passed with BufferLength as its length.
                                tcpSessionData(rxMessage.ieData.data.Value, rxMessage.ieData.data.BufferLength);
                            } else {
                                cynotor.ng.logtrace.Log("Missing IE: Data");
                            }
                            break;
                        }
                    } else {
                        cynotor.ng.logtrace.Log("Missing IE: MessageType");
                    }
                }
            }
        }

        public bool connect() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                // Starts the session with no endpoint overrides and returns what createVtpSession
                // reports.
                return this.createVtpSession(null, null);
            }
        }

        public void disconnect() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                // This only sends the close command. _connected changes later, when the proxy
                // answers with NotifyClosed or the session ends.
                txMessage.Clear();

                txMessage.ieMessageType.Present = true;
                txMessage.ieMessageType.m_eMessageType = VtpTcpProxyMessage.MessageType.EMessageType.CmdCloseConnection;

                sendMessage(txMessage);
            }
        }

        public void write(byte[] buffer, int length) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                txMessage.Clear();

                txMessage.ieMessageType.Present = true;
                txMessage.ieMessageType.m_eMessageType = VtpTcpProxyMessage.MessageType.EMessageType.CmdWriteData;

                txMessage.ieData.Present = true;
                txMessage.ieData.data.Set(buffer, length);

                sendMessage(txMessage);
            }
        }

        /// <summary>
        /// Subclasses implement these four callbacks, which are invoked from handleData and the
        /// session callbacks above.
        /// </summary>
        public abstract void tcpSessionConnected();
        public abstract void tcpSessionConnectError(string error);
        public abstract void tcpSessionDisconnected();
        public abstract void tcpSessionData(byte[] buffer, int length);
    }
}
