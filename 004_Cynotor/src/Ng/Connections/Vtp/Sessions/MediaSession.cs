/*
 * Opens an RTP media session through VTP and hands received RTP packets to an IMedia client. The
 * constructor stores the remote host, the port and the framing values. createSession uses them to
 * request either a fixed-payload or a variable-payload RTP session. A connect error, a refusal or
 * a session end is reported once as Failed; after that _Interface is null and later RTP data is
 * dropped. Cancelling clears _Interface before the base cancel for the same reason.
 */
namespace Cynotor.Ng.Connections.Vtp.Sessions{
    using Cynotor.Ng.LogTrace;
    using Cynotor.Ng.Connections.Vtp.Private;
    using Cynotor.Ng.Connections.Vtp.messages;
    using Cynotor.Ng.Connections.Vtp.proxy;

    public class MediaSession : VtpSession {
        private VtpPrivate _vtpPrivate;
        private IMedia _Interface;
        private object _ClientReference;
        private string _host;
        private int _port;
        private byte _payloadType;
        private int _samplesPerFrame;
        /// <summary>
        /// Null selects a variable-payload session; a value selects a fixed payload of that size.
        /// </summary>
        private int? _payloadSize;

        internal MediaSession(VtpPrivate vtpPrivate, bool encryptionRequired, IMedia interFace, object clientReference, string ip, int port,
                                byte payloadType, int samplesPerFrame, int? payloadSize)
            : base(vtpPrivate, null, encryptionRequired)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                _vtpPrivate = vtpPrivate;
                _Interface = interFace;
                _ClientReference = clientReference;
                _host = ip;
                _port = port;
                _payloadType = payloadType;
                _samplesPerFrame = samplesPerFrame;
                _payloadSize = payloadSize;
            }
        }

        protected override ChannelInfo createSession(string endpointAddress, int? endpointPort)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // Example: a payloadSize of 160 requests a fixed payload of 160, and null requests
                // a variable one. The endpoint arguments are not used in either case.
                if (_payloadSize != null) {
                    return this.VtpClientProtocol.txSessionStartRtpRequest(
                        ConnectionReference, _host, _port, _payloadType, _samplesPerFrame, _payloadSize.Value);
                }

                return this.VtpClientProtocol.txSessionStartRtpVarPayloadSessionRequest(
                    ConnectionReference, _host, _port, _payloadType, _samplesPerFrame);
            }
        }

        public override void cancelVtpSession()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                _Interface = null;
                base.cancelVtpSession();
            }
        }


        public override void vtpSessionConnected()
        {
            // Nothing is done on connect, because the client is only told about failures and sent
            // RTP data.
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }

        public override void vtpSessionConnectError(string error)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                if (_Interface != null)
                {
                    _Interface.Failed(this, _ClientReference, error);
                    _Interface = null;
                }
            }
        }

        public override void vtpSessionConnectRefused()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                if (_Interface != null)
                {
                    _Interface.Failed(this, _ClientReference, "Connection refused");
                    _Interface = null;
                }
            }
        }

        public override void vtpSessionEnded(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                if (_Interface != null)
                {
                    // A session end reaches the client as a failure, whatever the reason.
                    _Interface.Failed(this, _ClientReference, reason);
                    _Interface = null;
                }
            }
        }

        public override void handleRtpData(byte[] buffer, int offset, int length, short sequenceNumber, int timestamp)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // Buffer, offset, length, sequence number and timestamp are passed on unchanged.
                if (_Interface != null)
                {
                    _Interface.RtpData(this, _ClientReference, buffer, offset, length, sequenceNumber, timestamp);
                }
            }
        }
    }
}
