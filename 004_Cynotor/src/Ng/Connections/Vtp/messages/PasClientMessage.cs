using System;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp.messages
{
    /// <summary>
    /// Request to and answer from the proxy access server (PAS), on the PAS session's channel. The
    /// answer carries the proxy lists, the address records ("connectionserver", "vtpwebgateway",
    /// "vtptcpproxy") and the client options.
    /// </summary>
    public class PasClientMessage : CMessage
    {
        #region IE's

        public class MessageType : CIE
        {
            public enum EMessageType
            {
                PasInfoRequest,
                PasInfoResponse,
                PasReject,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class RejectReason : CIE
        {
            public CStringField Reason = new CStringField();
        }

        public RejectReason ieRejectReason = new RejectReason();

        public class ClientInfo : CIE
        {
            public CStringField UniqueKey = new CStringField();
        }

        public ClientInfo ieClientInfo = new ClientInfo();

        public class ClientIdentification : CIE
        {
            public CIntField MajorVersion = new CIntField();
            public CIntField MinorVersion = new CIntField();
            public CIntField Build = new CIntField();
            public CStringField Description = new CStringField();
        }

        public ClientIdentification ieClientIdentification = new ClientIdentification();

        // The three proxy lists have elements of the same layout under three class names: an
        // array is identified on the wire by its element's class name.

        /// <summary>
        /// A proxy the client could not use.
        /// </summary>
        public class FailedProxy : CIE
        {
            public CStringField Address = new CStringField();
            public CStringField ServiceName = new CStringField();
        }

        public CIEArray<FailedProxy> ieFailedList = new CIEArray<FailedProxy>();

        public class Proxy : CIE
        {
            public CStringField Address = new CStringField();
            public CStringField ServiceName = new CStringField();
        }

        public CIEArray<Proxy> ieProxyList = new CIEArray<Proxy>();

        public class EmergencyProxy : CIE
        {
            public CStringField Address = new CStringField();
            public CStringField ServiceName = new CStringField();
        }

        public CIEArray<EmergencyProxy> ieEmergencyList = new CIEArray<EmergencyProxy>();

        /// <summary>
        /// The end points of one name; the name is lowercase.
        /// </summary>
        public class CDnsResponse : CIE
        {
            public class Address : CIE
            {
                public CStringField IpAddress = new CStringField();
                public CIntField Port = new CIntField();
            }

            public CStringField Name = new CStringField();
            public CIEArray<Address> Addresses = new CIEArray<Address>();
        }

        public CIEArray<CDnsResponse> ieDnsResponse = new CIEArray<CDnsResponse>();

        /// <summary>
        /// A client option ("Proxy_GroupSize", ...).
        /// </summary>
        public class Option : CIE
        {
            public CStringField Name = new CStringField();
            public CStringField Value = new CStringField();
        }

        public CIEArray<Option> ieOptionsList = new CIEArray<Option>();

        /// <summary>
        /// What happened with one proxy since the previous request (Private.Statistics.ProxyStatistics);
        /// -1 in a number means not applied or not measured.
        /// </summary>
        public class ProxyStatistic : CIE
        {
            public CStringField Address = new CStringField();
            public CStringField ServiceName = new CStringField();
            public CBoolField InUse = new CBoolField();
            public CIntField Status = new CIntField();
            public CStringField AdditionalInfo = new CStringField();
            public CIntField SocketError = new CIntField();
            public CIntField AppliedMaxRoundtripThresholdMs = new CIntField();
            public CIntField AppliedMaxDelayThresholdMs = new CIntField();
            public CIntField AppliedNrOfProbePackets = new CIntField();
            public CIntField AppliedPayloadSizeBytes = new CIntField();
            public CIntField MeasuredRoundtripMs = new CIntField();
            public CIntField MeasuredDelayMs = new CIntField();
        }

        public CIEArray<ProxyStatistic> ieProxyStatistics = new CIEArray<ProxyStatistic>();

        /// <summary>
        /// An emergency proxy handed out since the previous request
        /// (Private.Statistics.AddressRetrieverStatistics).
        /// </summary>
        public class AddressRetrieverStatistic : CIE
        {
            public CStringField Address = new CStringField();
            public CStringField ServiceName = new CStringField();
        }

        public CIEArray<AddressRetrieverStatistic> ieAddressRetrieverStatistics = new CIEArray<AddressRetrieverStatistic>();

        #endregion
    }
}
