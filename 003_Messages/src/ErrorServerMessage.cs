/*
 * Describes the error server exchange: a request type, the error texts at four lengths (header,
 * short, medium and long), flags the client sends back to say which texts it used, and a user name
 * with a platform for statistics. Instance returns the one shared message object built when the
 * type is first used.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Texts the error server gives for a failure, and the report of which of them the client
    /// showed.
    /// </summary>
    public class ErrorServerMessage : CMessage
    {
        #region construction

        static ErrorServerMessage _instance = new ErrorServerMessage();

        public static ErrorServerMessage Instance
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
                ERRORSERVER_MODULE_REQUEST,
            };

            public CEnumField<EMessageType> eType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class ErrorInfo : CIE
        {
            /// <summary>
            /// Information is the only member, so its value is 0.
            /// </summary>
            public enum EErrorType
            {
                Information,
            };

            /// <summary>
            /// The medium and long texts are sub-elements holding one string each, while the header
            /// and short text are plain fields of ErrorInfo itself.
            /// </summary>
            public class MediumText : CIE
            {
                public CStringField sMediumText = new CStringField();
            }

            public class LongText : CIE
            {
                public CStringField sLongText = new CStringField();
            }

            public CStringField sHeader = new CStringField();
            public CStringField sShortText = new CStringField();
            public CEnumField<EErrorType> eErrorType = new CEnumField<EErrorType>();
            public MediumText ieMediumText = new MediumText();
            public LongText ieLongText = new LongText();
        }

        public ErrorInfo ieErrorInfo = new ErrorInfo();

        public class UsedInfo : CIE
        {
            /// <summary>
            /// One flag for each text of ErrorInfo, in the same order: header, short, medium and
            /// long.
            /// </summary>
            public CBoolField bHeaderUsed = new CBoolField();
            public CBoolField bShortTextUsed = new CBoolField();
            public CBoolField bMediumTextUsed = new CBoolField();
            public CBoolField bLongTextUsed = new CBoolField();
        }

        public UsedInfo ieUsedInfo = new UsedInfo();

        public class StatisticsInfo : CIE
        {
            public CStringField sUsername = new CStringField();
            public CEnumField<Cynotor.Enums.EPlatform> ePlatform = new CEnumField<Cynotor.Enums.EPlatform>();
        }

        public StatisticsInfo ieStatisticsInfo = new StatisticsInfo();

        /// <summary>
        /// Has no fields; the client only ever marks it absent.
        /// </summary>
        public class RuleProcessorMessage : CIE
        {
        }

        public RuleProcessorMessage ieRuleProcessorMessage = new RuleProcessorMessage();

        #endregion
    }
}
