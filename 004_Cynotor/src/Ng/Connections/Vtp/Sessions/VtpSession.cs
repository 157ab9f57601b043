namespace Cynotor.Ng.Connections.Vtp.Sessions{
    using System;
    using Cynotor.Ng.LogTrace;
    using Cynotor.Ng.Messaging;
    using Cynotor.Ng.Connections.Vtp.Private;

    /// <summary>
    /// One session on a channel of the tunnel. A subclass picks the channel type and end point in
    /// createSession; VtpPrivate routes the channel's events to the virtual methods below, which do
    /// nothing unless overridden.
    /// </summary>
    public abstract class VtpSession {
        private readonly VtpPrivate _vtpPrivate;
        private readonly bool _encryptionRequired;

        protected VtpSession(VtpPrivate vtpPrivate, IVtpSession vtpSessionItf, bool encryptionRequired) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _vtpPrivate = vtpPrivate;
                _encryptionRequired = encryptionRequired;
            }
        }

        /// <summary>
        /// Requests the channel; null when none could be requested.
        /// </summary>
        protected abstract ChannelInfo createSession(string endpointAddress, int? endpointPort);

        /// <summary>
        /// The channel, set once createVtpSession succeeded.
        /// </summary>
        public ChannelInfo Channel { get; private set; }

        public VtpClientProtocol VtpClientProtocol {
            get { return _vtpPrivate.VtpClientProtocol; }
        }

        /// <summary>
        /// The TLS connection to the proxy.
        /// </summary>
        public object ConnectionReference {
            get { return _vtpPrivate.ConnectionReference; }
        }

        public bool createVtpSession(string endpointAddress, int? endpointPort) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                ChannelInfo channel = createSession(endpointAddress, endpointPort);

                if (channel == null) {
                    return false;
                }

                Channel = channel;
                _vtpPrivate.vtpSessionCreated(channel, this);
                return true;
            }
        }

        /// <summary>
        /// Ends the session at the client's request; the proxy's answer is not passed on.
        /// </summary>
        public virtual void cancelVtpSession() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (Channel != null) {
                    VtpClientProtocol.txCancelSession(Channel);
                }
            }
        }

        /// <summary>
        /// Ends the session; the proxy's answer ends it through vtpSessionEnded.
        /// </summary>
        public void disconnectVtpSession() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (Channel != null) {
                    VtpClientProtocol.txStopSession(Channel);
                }
            }
        }

        public virtual void vtpSessionConnected() {
        }

        public virtual void vtpSessionConnectRefused() {
        }

        public virtual void vtpSessionConnectError(string error) {
        }

        public virtual void vtpSessionEnded(string reason) {
        }

        /// <summary>
        /// One message received on a TCP channel.
        /// </summary>
        public virtual void handleData(byte[] buffer, int length) {
        }

        /// <summary>
        /// One packet received on an RTP channel.
        /// </summary>
        public virtual void handleRtpData(byte[] buffer, int offset, int length, short sequenceNumber, int timestamp) {
        }

        /// <summary>
        /// Sends on the channel in the form its type needs: a session message on a TCP channel, a
        /// packet on an RTP channel.
        /// </summary>
        public void sendData(byte[] buffer, int offset, int count) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (Channel == null) {
                    return;
                }

                switch (Channel.Type) {
                case ChannelInfo.ChannelTypeEnum.TYPE_TCP:
                    if (offset != 0) {
                        byte[] data = new byte[count];
                        Buffer.BlockCopy(buffer, offset, data, 0, count);
                        buffer = data;
                    }
                    VtpClientProtocol.sendSessionData(Channel, buffer, count, _encryptionRequired);
                    break;

                case ChannelInfo.ChannelTypeEnum.TYPE_RTP:
                    VtpClientProtocol.txRtpSendData(Channel, buffer, offset, count);
                    break;

                case ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD:
                    VtpClientProtocol.txRtpVarPayloadSendData(Channel, buffer, offset, count);
                    break;
                }
            }
        }

        protected void sendMessage(CMessage message) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                VtpClientProtocol.sendSessionMessage(Channel, message, _encryptionRequired);
            }
        }
    }
}
