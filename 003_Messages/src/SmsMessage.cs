/*
 * Describes the SMS exchange: a REQUEST carries the sender and target numbers, the text, a
 * character count and a Guid, and a RESULT carries one result code with an extra error string. The
 * Guid is a string field, so its format is whatever the sender writes. Instance returns the shared
 * message object built when the type is first used.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// An SMS request and its result. The sender's Guid comes back in the result, so a result can
    /// be matched to its request.
    /// </summary>
    public class SmsMessage : CMessage
    {
        #region construction

        static SmsMessage _instance = new SmsMessage();

        public static SmsMessage Instance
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
                /// <summary>
                /// REQUEST is 0 and RESULT 1.
                /// </summary>
                REQUEST,
                RESULT,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class ANr : CIE
        {
            public CStringField m_sNumber = new CStringField();
        }

        public ANr ieANr = new ANr();

        public class BNr : CIE
        {
            public CStringField m_sNumber = new CStringField();
        }

        public BNr ieBNr = new BNr();

        public class Text : CIE
        {
            public CStringField m_sText = new CStringField();
        }

        public Text ieText = new Text();

        public class CharacterCount : CIE
        {
            /// <summary>
            /// The count is sent as its own field next to the text, so it need not equal the
            /// string's length in C# chars; nothing here keeps the two in step.
            /// </summary>
            public CUIntField m_uiCharacterCount = new CUIntField();
        }

        public CharacterCount ieCharacterCount = new CharacterCount();

        /// <summary>
        /// This nested class named Guid hides System.Guid inside SmsMessage, so code here that
        /// means the system type has to write System.Guid.
        /// </summary>
        public class Guid : CIE
        {
            public CStringField m_sGuid = new CStringField();
        }

        public Guid ieGuid = new Guid();

        public class Result : CIE
        {
            /// <summary>
            /// SUCCESS is 0 and every other code is above it; the 17 members run from 0 to 16, with
            /// SMS_SERVICE_TYPE_IS_NOT_ALLOWED_FOR_THIS_LABEL last at 16.
            /// </summary>
            public enum ESmsResult
            {
                SUCCESS,
                INTERNAL_ERROR,
                CONTENT_ERROR,
                SUBSCRIPTION_ERROR,
                SYSTEM_DISABLED,
                RESULT_ERROR,
                BALANCE_TOO_LOW,
                CONNECTION_FAIL,
                OPERATOR_FAIL,
                UNSUPPORTED_OPERATOR,
                NO_ROUTE,
                OPERATOR_DELIVERY_REPORT_NOT_RECEIVED,
                SYSTEM_IN_MAINTENANCE,
                PREMIUM_SMS_SCHEDULE_TIME_SLOT_ERROR,
                PREMIUM_SMS_SCHEDULE_TIME_SLOT_TOO_LONG,
                PREMIUM_SMS_CARRIER_NOT_SUPPORTED,
                SMS_SERVICE_TYPE_IS_NOT_ALLOWED_FOR_THIS_LABEL,
            };

            public CEnumField<ESmsResult> m_eResult = new CEnumField<ESmsResult>();
            public CStringField m_sOptionalError = new CStringField();
        }

        public Result ieResult = new Result();

        #endregion
    }
}
