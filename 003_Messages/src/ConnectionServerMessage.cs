using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Carried as the payload of a portal session: asks the connection server to relay a message
    /// (its payload) to one of the servers behind it, and brings back the result.
    /// </summary>
    public class ConnectionServerMessage : CMessage
    {
        #region construction

        static ConnectionServerMessage _instance = new ConnectionServerMessage();

        public static ConnectionServerMessage Instance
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
                Test,
                RelayToUserServer,
                RELAY,
                UserServerMessage,
                LocalAccessMessage,
                ErrorServerMessage,
                CLIENT_SETTINGS_SERVER,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class Payload : CIE
        {
            public CBinaryField Data = new CBinaryField();
        }

        public Payload iePayload = new Payload();

        public class Result : CIE
        {
            public CBoolField m_bSuccess = new CBoolField();
            public CStringField m_sDescription = new CStringField();
        }

        public Result ieResult = new Result();

        #endregion
    }
}
