/*
 * Declares the information elements of the tunnel's control message: the message type, the channel
 * concerned, an end reason, echo payload, preferred WAN, client identification, destination
 * address, and the parameters of fixed- and variable-payload RTP channels. One message object
 * holds a field for each of these elements.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp.messages
{
    /// <summary>
    /// Control message of the tunnel, sent on channel 0 in both directions.
    /// </summary>
    public class VtpClientMessage : CMessage
    {
        #region IE's

        public class MessageType : CIE
        {
            public enum EMessageType
            {
                /// <summary>
                /// C# numbers these members from 0 in declaration order, so ClientIdentification is
                /// 0 and ShutdownRequest is 13. Adding a member anywhere except the end shifts the
                /// values of every member after it.
                /// </summary>
                ClientIdentification,
                PasServerSessionRequest,
                VtpTcpSessionRequest,
                UdpRtpSessionRequest,
                UdpRtpVarPayloadSessionRequest,
                EndSession,
                SessionRefused,
                VtpTcpConnectionFailed,
                VtpTcpConnectionEstablished,
                StopRequest,
                EchoDataRequest,
                EchoDataResponse,
                PreferredWanUpdate,
                ShutdownRequest,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        /// <summary>
        /// The channel (1..255) the message is about.
        /// </summary>
        public class SessionNumber : CIE
        {
            /// <summary>
            /// Channel 0 carries these control messages themselves, so a session number here always
            /// names one of the other channels.
            /// </summary>
            public CIntField sessionNumber = new CIntField();
        }

        public SessionNumber ieSessionNumber = new SessionNumber();

        /// <summary>
        /// Why a session ended or failed; code 0 is a normal end.
        /// </summary>
        public class EndSessionReason : CIE
        {
            public CIntField reasonCode = new CIntField();
            public CStringField reason = new CStringField();
        }

        public EndSessionReason ieEndSessionReason = new EndSessionReason();

        /// <summary>
        /// Probe payload, echoed unchanged.
        /// </summary>
        public class EchoData : CIE
        {
            public CBinaryField payload = new CBinaryField();
        }

        public EchoData ieEchoData = new EchoData();

        public class PreferredWan : CIE
        {
            public CIntField preferredWan = new CIntField();
        }

        public PreferredWan iePreferredWan = new PreferredWan();

        public class ClientIdentification : CIE
        {
            /// <summary>
            /// These are the same four values as PasClientMessage.ClientIdentification, under
            /// lowercase field names.
            /// </summary>
            public CIntField majorVersion = new CIntField();
            public CIntField minorVersion = new CIntField();
            public CIntField build = new CIntField();
            public CStringField description = new CStringField();
        }

        public ClientIdentification ieClientIdentification = new ClientIdentification();

        /// <summary>
        /// Where the proxy connects the channel to.
        /// </summary>
        public class DestinationAddress : CIE
        {
            public CStringField address = new CStringField();
            public CIntField port = new CIntField();
        }

        public DestinationAddress ieDestinationAddress = new DestinationAddress();

        /// <summary>
        /// A fixed-size RTP channel: every packet carries exactly payloadSize bytes.
        /// </summary>
        public class RtpSessionInfo : CIE
        {
            /// <summary>
            /// Unlike RtpVarPayloadSessionInfo, this element carries a payload size. Media.Start
            /// requests this fixed-size kind only when its payloadSize argument is given.
            /// </summary>
            public CByteField payloadType = new CByteField();
            public CIntField frameSize = new CIntField();
            public CIntField payloadSize = new CIntField();
        }

        public RtpSessionInfo ieRtpSessionInfo = new RtpSessionInfo();

        public class RtpVarPayloadSessionInfo : CIE
        {
            public CByteField payloadType = new CByteField();
            public CIntField samplesPerFrame = new CIntField();
        }

        public RtpVarPayloadSessionInfo ieRtpVarPayloadSessionInfo = new RtpVarPayloadSessionInfo();

        #endregion
    }
}
