using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Start, alerting, connect and end of a call.
    /// </summary>
    public class SimpleCallControlMessage : CMessage
    {
        #region construction

        static SimpleCallControlMessage _instance = new SimpleCallControlMessage();

        public static SimpleCallControlMessage Instance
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
                StartRequest,
                AlertingNotification,
                ConnectNotification,
                EndNotification,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class ANumber : CIE
        {
            public CStringField m_sNumber = new CStringField();
        }

        public ANumber ieANumber = new ANumber();

        /// <summary>
        /// Has no fields; present means the A number must not be shown to the called party.
        /// </summary>
        public class ANumberPresentationNotAllowed : CIE
        {
        }

        public ANumberPresentationNotAllowed ieANumberPresentationNotAllowed = new ANumberPresentationNotAllowed();

        public class BNumber : CIE
        {
            public CStringField m_sNumber = new CStringField();
        }

        public BNumber ieBNumber = new BNumber();

        /// <summary>
        /// SCCPError means the reason is in the end cause of the additional signaling message.
        /// </summary>
        public class EndCause : CIE
        {
            public enum EEndCause
            {
                Unknown,
                NormalClearing,
                UserBusy,
                NoAnswerFromUser,
                TrafficTooLong,
                SCCPError,
            };

            public CEnumField<EEndCause> m_eEndCause = new CEnumField<EEndCause>();
        }

        public EndCause ieEndCause = new EndCause();

        #endregion
    }
}
