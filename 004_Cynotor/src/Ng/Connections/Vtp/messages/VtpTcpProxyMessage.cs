/*
 * Lays out a proxy message as information elements: a type selector, a connection request carrying
 * an address, a port and a connection kind, and one block of bytes.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp.messages
{
    /// <summary>
    /// Commands to and notifications from the "vtptcpproxy" end point, which opens a TCP
    /// connection on the client's behalf.
    /// </summary>
    public class VtpTcpProxyMessage : CMessage
    {
        #region IE's

        public class MessageType : CIE
        {
            /// <summary>
            /// Members go on the wire as their position number through CEnumField, so
            /// CmdCreateConnection is 0 and NotifyReceivedData is 6; a new member belongs at the
            /// end, since reordering the list would change what a peer reads.
            /// </summary>
            public enum EMessageType
            {
                CmdCreateConnection,
                CmdCloseConnection,
                CmdWriteData,
                NotifyConnected,
                NotifyConnectError,
                NotifyClosed,
                NotifyReceivedData,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class CreateConnection : CIE
        {
            /// <summary>
            /// RawSocket is the only kind, and as the zero value it is also what a new field holds.
            /// </summary>
            public enum ConnectionType
            {
                RawSocket,
            };

            public CStringField address = new CStringField();
            public CIntField port = new CIntField();
            public CEnumField<ConnectionType> m_eConnectionType = new CEnumField<ConnectionType>();
        }

        public CreateConnection ieCreateConnection = new CreateConnection();

        public class Data : CIE
        {
            public CBinaryField data = new CBinaryField();
        }

        public Data ieData = new Data();

        #endregion
    }
}
