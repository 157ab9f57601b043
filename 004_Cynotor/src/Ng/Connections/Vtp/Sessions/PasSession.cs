/*
 * Carries PAS client messages over a VTP session and routes every outcome to the owning VtpPrivate
 * instead of a client interface. createSession starts a PAS server session. sendPasInfoRequest
 * builds and sends an info request that holds the client identity, the failed proxies and the
 * accumulated statistics. Decoded replies are dispatched by message type to pasResponse or
 * pasReject. The connect, refusal and connect-error events map to pasConnected, pasReject and
 * pasConnectFailed.
 */
namespace Cynotor.Ng.Connections.Vtp.Sessions
{
    using System;
    using Cynotor.Ng.LogTrace;
    using Cynotor.Ng.Connections.Vtp.Private;
    using Cynotor.Ng.Connections.Vtp.messages;
    using Cynotor.Ng.Connections.Vtp.proxy;
    using System.Collections.Generic;
    using Cynotor.Ng.Connections.Vtp.Private.Statistics;

    public class PasSession : VtpSession
    {
        private VtpPrivate vtp;
        private ProxySelection proxySelection;

        /// <summary>
        /// Separate objects are used for sending and receiving, so decoding a reply never touches a
        /// request that is being built.
        /// </summary>
        private readonly PasClientMessage txMessage = new PasClientMessage();
        private readonly PasClientMessage rxMessage = new PasClientMessage();

        public PasSession(IVtpSession vtpSessionItf, VtpPrivate vtpPrivate, ProxySelection proxySelection)
            : base(vtpPrivate, vtpSessionItf, false)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                this.vtp = vtpPrivate;
                this.proxySelection = proxySelection;
            }
        }

        protected override ChannelInfo createSession(String endpointAddress, int? endpointPort)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // The endpoint arguments are ignored, and only the connection reference is passed.
                return this.VtpClientProtocol.txPasServerSessionStart(ConnectionReference);
            }
        }

        public override void handleData(byte[] buffer, int length)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // A message that fails to decode, or has no message type, is dropped without any
                // callback.
                if (rxMessage.Decode(buffer, length))
                {
                    cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(Activity.Vtp, "PasClientMessage", rxMessage.ToString());

                    if (rxMessage.ieMessageType.Present)
                    {
                        // Only info responses and rejects are acted on. Any other type is ignored.
                        switch (rxMessage.ieMessageType.m_eMessageType.Value)
                        {
                            case PasClientMessage.MessageType.EMessageType.PasInfoResponse:
                                vtp.pasResponse(rxMessage);
                                break;
                            case PasClientMessage.MessageType.EMessageType.PasReject:
                                // Example: a reject that has no reason IE is reported as
                                // "Unknown".
                                vtp.pasReject(rxMessage.ieRejectReason.Present ? rxMessage.ieRejectReason.Reason.Value : "Unknown");
                                break;
                        }
                    }
                }
            }
        }

        public void sendPasInfoRequest(
                String uniqueKey,
                int majorVersion,
                int minorVersion,
                int build,
                String description,
                VtpSettings.Proxy currentProxy)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                txMessage.Clear();

                txMessage.ieMessageType.Present = true;
                txMessage.ieMessageType.m_eMessageType = PasClientMessage.MessageType.EMessageType.PasInfoRequest;

                txMessage.ieClientInfo.Present = true;
                txMessage.ieClientInfo.UniqueKey = uniqueKey;

                txMessage.ieClientIdentification.Present = true;
                txMessage.ieClientIdentification.MajorVersion = majorVersion;
                txMessage.ieClientIdentification.MinorVersion = minorVersion;
                txMessage.ieClientIdentification.Build = build;
                txMessage.ieClientIdentification.Description = description;

                // Each failed proxy becomes one failed-list entry, in list order, with its address
                // converted to string form.
                List<VtpSettings.Proxy> proxies = proxySelection.getFailedProxies();

                for (int i = 0; i < proxies.Count; i++)
                {
                    txMessage.ieFailedList[i].Address = IpAddress.IntToString(
                                proxies[i].Address);
                    txMessage.ieFailedList[i].ServiceName = proxies[i].ServiceName;
                }

                // Both statistics collectors are drained into this message, so the next request
                // carries only what was gathered after this call.
                AddressRetrieverStatistics.Instance.AddAllStatsToMessageAndClearStats(txMessage);

                ProxyStatistics.Instance.AddAllStatsToMessageAndClearStats(txMessage);

                this.sendMessage(txMessage);
            }
        }

        public override void vtpSessionConnected()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                vtp.pasConnected();
            }
        }

        public override void vtpSessionConnectRefused()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // A refused connect is passed on as a reject with an empty reason.
                vtp.pasReject("");
            }
        }

        public override void vtpSessionConnectError(String error)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                vtp.pasConnectFailed(error);
            }
        }
    }
}
