using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// A session between the client and a server behind the connection server. The session id is
    /// given by the side that opens the session; the payload is the message of that session.
    /// </summary>
    public class PortalMessage : CMessage
    {
        #region construction

        static PortalMessage _instance = new PortalMessage();

        public static PortalMessage Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region IE's

        public class MessageType : CIE
        {
            public enum EMessageType
            {
                VOIPSessionMessage,
                Message,
                Stopped,
                Failed,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class SessionId : CIE
        {
            public CUIntField m_uiId = new CUIntField();
            public CBoolField m_bIdCreatedBySender = new CBoolField();
        }

        public SessionId ieSessionId = new SessionId();

        public class Payload : CIE
        {
            public CBinaryField Data = new CBinaryField();
        }

        public Payload iePayload = new Payload();

        public class FailDescription : CIE
        {
            public CStringField m_sDescription = new CStringField();
        }

        public FailDescription ieFailDescription = new FailDescription();

        #endregion
    }
}
