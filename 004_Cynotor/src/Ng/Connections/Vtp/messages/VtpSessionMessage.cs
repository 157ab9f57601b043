using System;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp.messages
{
    /// <summary>
    /// What goes on a TCP channel of the tunnel: the end point's data, or the receiver's
    /// acknowledgement of it.
    /// </summary>
    public class VtpSessionMessage : CMessage
    {
        #region IE's

        public class MessageType : CIE
        {
            /// <summary>
            /// EncryptedEndPointData only flags that the sender asked for encryption; the data is
            /// carried as it is.
            /// </summary>
            public enum EMessageType
            {
                EndPointData,
                EncryptedEndPointData,
                EndPointDataAck,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        /// <summary>
        /// Bytes of the acknowledged frame, channel byte and length included.
        /// </summary>
        public class EndPointAckSize : CIE
        {
            public CIntField size = new CIntField();
        }

        public EndPointAckSize ieEndPointAckSize = new EndPointAckSize();

        public class EndPointData : CIE
        {
            public CBinaryField binData = new CBinaryField();
        }

        public EndPointData ieEndPointData = new EndPointData();

        #endregion
    }
}
