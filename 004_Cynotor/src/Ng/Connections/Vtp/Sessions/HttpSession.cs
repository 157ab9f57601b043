/*
 * Performs one web request over VTP and delivers the response body to an IWebGateway client. The
 * constructor fills a WebGatewayMessage with the request type, the URL and optional key/value
 * parameters. createSession opens a TCP channel to the "vtpwebgateway" DNS endpoint, and once that
 * channel is connected the prepared message is sent. Each decoded reply must carry a 2xx HTTP
 * result code and binary data. Chunks are held back by one, so the session end can mark the last
 * one as final; any failure or a cancel clears _Interface, and nothing further reaches the client.
 */
namespace Cynotor.Ng.Connections.Vtp.Sessions{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Cynotor.Ng.LogTrace;
    using Cynotor.Ng.Connections.Vtp.Private;
    using Cynotor.Ng.Connections.Vtp.messages;
    using Cynotor.Ng.Connections.Vtp.proxy;

    public class HttpSession : VtpSession {
        private VtpPrivate _vtpPrivate;

        private object _ClientReference;
        private IWebGateway _Interface;
        /// <summary>
        /// Built as the request in the constructor, and then reused to decode every reply.
        /// </summary>
        private readonly WebGatewayMessage _WebGatewayMessage = new WebGatewayMessage();
        /// <summary>
        /// Copy of the newest chunk, which the client has not yet received. It stays null until the
        /// first valid reply.
        /// </summary>
        private byte[] _PreviousReceivedData = null;

        internal HttpSession(VtpPrivate vtpPrivate, IVtpSession vtpSessionItf ,string url, Dictionary<string, string> Params, IWebGateway interFace, object clientReference)
           : base(vtpPrivate, vtpSessionItf, false) {
            using(CLogTrace.FwFunctionEntry(Activity.Vtp, this)){
                _Interface = interFace;
                _ClientReference = clientReference;

                _WebGatewayMessage.Clear();

                _WebGatewayMessage.ieMessageType.Present = true;
                _WebGatewayMessage.ieMessageType.m_eMessageType = WebGatewayMessage.MessageType.EMessageType.WebRequestData;

                _WebGatewayMessage.ieUrl.Present = true;
                _WebGatewayMessage.ieUrl.url = url;

                _vtpPrivate = vtpPrivate;

                // Parameters are copied in dictionary order into successive key/value elements.
                // Keys and Values enumerate in matching order, so each key is paired with its own
                // value.
                if (Params != null) {
                    for (int i = 0; i < Params.Keys.Count; i++) {
                        _WebGatewayMessage.ieKeyValuePair[i].key = Params.Keys.ElementAt(i);
                        _WebGatewayMessage.ieKeyValuePair[i].value = Params.Values.ElementAt(i);
                    }
                }
            }
        }

        protected override ChannelInfo createSession(string endpointAddress, int? endpointPort) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                VtpSettings.Dns record = _vtpPrivate.getDnsRecord("vtpwebgateway");

                // Only the DNS record is used and the endpoint arguments are ignored. With no
                // record, or no endpoint in it, null is returned and no channel is started.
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

        public override void cancelVtpSession() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                _Interface = null;
                base.cancelVtpSession();
            }
        }


        public override void vtpSessionConnected() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                // Sends the request built in the constructor as soon as the channel is up.
                this.VtpClientProtocol.sendSessionMessage(Channel, _WebGatewayMessage, true);
            }
        }

        public override void handleData(byte[] buffer, int length) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Vtp, "length           ", length);
                if (_Interface == null) {
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "WebGateway session already canceled... no need for further processing");
                    return;
                }

                // The checks run in this order: decode, result code present, code in 200..299,
                // body present. The first check that fails sends Failed and clears _Interface, so
                // a held-back chunk is then never delivered.
                if (!_WebGatewayMessage.Decode(buffer, length)) {
                    _Interface.Failed(this, _ClientReference, "Unable to decode WebGatewayMessage");
                    _Interface = null;
                    return;
                }

                cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(Activity.Vtp, "WebGatewayMessage", _WebGatewayMessage.ToString());
                if (!_WebGatewayMessage.ieHttpResultCode.Present) {
                    _Interface.Failed(this, _ClientReference, "No http resultcode available");
                    _Interface = null;
                    return;
                }

                // Example: 204 passes this check, while 301 or 404 fails and the code appears in
                // the message.
                if ((_WebGatewayMessage.ieHttpResultCode.resultCode < 200) || (_WebGatewayMessage.ieHttpResultCode.resultCode >= 300)) {
                    _Interface.Failed(this, _ClientReference, string.Format("Http request failed, http resultcode is {0}", _WebGatewayMessage.ieHttpResultCode.resultCode.Value));
                    _Interface = null;
                    return;
                }

                if (!_WebGatewayMessage.ieBinaryData.Present) {
                    _Interface.Failed(this, _ClientReference, "No data returned by webserver");
                    _Interface = null;
                    return;
                }

                // Example with chunks A, B and C: A is stored; B delivers A as non-final and
                // stores B; C delivers B and stores C; the session end then delivers C as final.
                if (_PreviousReceivedData != null) {
                    _Interface.Data(this, _ClientReference, _PreviousReceivedData, false);
                }
                // The bytes are copied out because _WebGatewayMessage is reused for the next
                // decode. Only BufferLength bytes are taken.
                byte[] receivedData = new byte[_WebGatewayMessage.ieBinaryData.data.BufferLength];
                Buffer.BlockCopy(_WebGatewayMessage.ieBinaryData.data.Value, 0, receivedData, 0, _WebGatewayMessage.ieBinaryData.data.BufferLength);
                _PreviousReceivedData = receivedData;
            }
        }

        public override void vtpSessionConnectRefused() {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_Interface != null) {
                    _Interface.Failed(this, _ClientReference, "The VTP session was refused");
                    _Interface = null;
                }
            }
        }

        public override void vtpSessionConnectError(string error) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_Interface != null) {
                    // The client gets a fixed text, and the error argument is not included in it.
                    _Interface.Failed(this, _ClientReference, "Unable to connect the VTP session");
                    _Interface = null;
                }
            }
        }

        /// <summary>
        /// A normal end delivers the held-back last chunk as the final one. If no chunk was
        /// received, the client gets a failure with the end reason.
        /// </summary>
        public override void vtpSessionEnded(string reason) {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this)) {
                if (_Interface != null) {
                    if (_PreviousReceivedData != null) {
                        _Interface.Data(this, _ClientReference, _PreviousReceivedData, true);
                    } else {
                        _Interface.Failed(this, _ClientReference, string.Format("VTP session ended without data: {0}", reason));
                    }
                    _Interface = null;
                }
            }
        }
    }
}
