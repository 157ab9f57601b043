/*
 * Opens a VTP session to the connection server and relays its events to an IConnectionServer
 * client. createSession takes the target from the "connectionserver" DNS record, lets a
 * caller-supplied address and port override it, and starts a TCP channel. The connect, failure,
 * end and data callbacks forward to the client interface, together with the client reference given
 * at construction. _Interface also serves as a liveness flag: cancelling or any failure clears it,
 * and every later callback is then dropped, so the client sees at most one Failed.
 */
namespace Cynotor.Ng.Connections.Vtp.Sessions{
    using Cynotor.Ng.LogTrace;
    using Cynotor.Ng.Connections.Vtp.Private;
    using Cynotor.Ng.Connections.Vtp.proxy;

    public class ConnectionServerSession : VtpSession {
        private VtpPrivate _vtpPrivate;
        private IConnectionServer _Interface;
        /// <summary>
        /// Opaque value passed back unchanged with every callback to the client.
        /// </summary>
        private object _ClientReference;

        internal ConnectionServerSession(VtpPrivate vtpPrivate, bool encryptionRequired, IConnectionServer interFace, object clientReference)
            : base(vtpPrivate, null, encryptionRequired) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _vtpPrivate = vtpPrivate;
                _Interface = interFace;
                _ClientReference = clientReference;
            }
        }

        protected override ChannelInfo createSession(string endpointAddress, int? endpointPort) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                // Defaults are an empty address and port 443. If there is no DNS endpoint and no
                // endpointAddress, the address stays empty and no channel is started.
                string address = "";
                int port = 443;
                VtpSettings.Dns record = _vtpPrivate.getDnsRecord("connectionserver");

                // Address and port are overridden independently. Example: with a DNS endpoint on
                // port 8443, endpointPort 9000 and no endpointAddress, the DNS address is used
                // with port 9000.
                if (record != null && record.Endpoint != null) {
                    address = IpAddress.IntToString(record.Endpoint.Address);
                    port = (int)record.Endpoint.Port;
                }
                // Otherwise try to override with a preconfigured endpoint
                if (endpointAddress != null) {
                    cynotor.ng.logtrace.Trace(Activity.Vtp, "Overriding endpoint address to {0}", endpointAddress);
                    address = endpointAddress;
                }

                // Otherwise try to override with a preconfigured endpoint
                if (endpointPort != null) {
                    cynotor.ng.logtrace.Trace(Activity.Vtp, "Overriding endpoint port to {0}", endpointPort.Value);
                    port = endpointPort.Value;
                }

                // Only the address is checked, because the port always has a value, at worst the
                // default 443.
                if (string.IsNullOrEmpty(address)) {
                    cynotor.ng.logtrace.Trace(Activity.Vtp, "No address for channel creation");
                    return null;
                }

                VtpClientProtocol clientProtocol = this.VtpClientProtocol;


                return clientProtocol.txSessionStart(
                        ConnectionReference, address, (uint)port, ChannelInfo.ChannelTypeEnum.TYPE_TCP);
            }
        }

        public override void cancelVtpSession() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                // The interface is cleared before the base cancel, so no callback that arrives
                // during or after the cancel is forwarded.
                _Interface = null;
                base.cancelVtpSession();
            }
        }


        public override void vtpSessionConnected() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                // A successful connect leaves _Interface set, because data and a later end or
                // failure must still reach the client.
                if (_Interface != null) {
                    _Interface.Connected(this, _ClientReference);
                }
            }
        }

        public override void vtpSessionConnectError(string error) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_Interface != null) {
                    _Interface.Failed(this, _ClientReference, error);
                    _Interface = null;
                }
            }
        }

        public override void vtpSessionConnectRefused() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_Interface != null) {
                    _Interface.Failed(this, _ClientReference, "Connection refused");
                    _Interface = null;
                }
            }
        }

        public override void vtpSessionEnded(string reason) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_Interface != null) {
                    // An end is reported to the client as a failure carrying the reason, even
                    // after a successful connect.
                    _Interface.Failed(this, _ClientReference, reason);
                    _Interface = null;
                }
            }
        }

        public override void handleData(byte[] buffer, int length) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_Interface != null) {
                    // Data is forwarded with offset 0 and the given length.
                    _Interface.Data(this, _ClientReference, buffer, 0, length);
                }
            }
        }
    }
}
