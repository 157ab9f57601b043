/*
 * Describes the extra call details that travel with call control: a message type, the total charge
 * with call duration, setup charge and tariff, currency, an end cause, a call reference, routing
 * hints and DTMF digits with a flag for one-sided playback. Each element is a nested CIE class
 * with typed fields, and one object of each type is created on the message, so its shape is fixed
 * at construction. Instance hands out one shared object built when the type is first used.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Charging, call reference, routing and DTMF details that go with the call control message.
    /// Charges are in millionths of the currency unit.
    /// </summary>
    public class AdditionalCynotorVoipSignalingMessage : CMessage
    {
        #region construction

        /// <summary>
        /// Set by the static initializer before the class is first used, so Instance does not
        /// return null and gives the same object, with its public IE fields, to every caller.
        /// </summary>
        static AdditionalCynotorVoipSignalingMessage _instance = new AdditionalCynotorVoipSignalingMessage();

        public static AdditionalCynotorVoipSignalingMessage Instance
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
            /// <summary>
            /// Members take 0, 1 and 2 in the order written; adding one in the middle shifts the
            /// value of every later member.
            /// </summary>
            public enum EMessageType
            {
                InvoiceNotification,
                UpdateNotification,
                DtmfNotification,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class TotalChargeForCall : CIE
        {
            public CUIntField m_uiCallDuration = new CUIntField();
            /// <summary>
            /// Signed 64-bit and in millionths of the currency unit, so a value of 2500000 stands
            /// for 2.5 units.
            /// </summary>
            public CInt64Field m_i64Charge = new CInt64Field();
        }

        public TotalChargeForCall ieTotalChargeForCall = new TotalChargeForCall();

        public class ChargeInfo : CIE
        {
            public CInt64Field m_i64SetupCharge = new CInt64Field();
            public CInt64Field m_i64Tariff = new CInt64Field();
        }

        public ChargeInfo ieChargeInfo = new ChargeInfo();

        public class CurrencyDetails : CIE
        {
            public CStringField m_sCurrency = new CStringField();
            public CInt64Field m_i64CurrencyConversion = new CInt64Field();
        }

        public CurrencyDetails ieCurrencyDetails = new CurrencyDetails();

        public class EndCause : CIE
        {
            /// <summary>
            /// InsufficientBalance is 0 and InvalidNumber 1, and the three END_CAUSE_ members
            /// follow as 2 to 4. The callback call's end cause enum uses the same END_CAUSE_ names
            /// with other values, so casting one enum to the other gives a different cause:
            /// DESTINATION_OUT_OF_ORDER is 2 here and 4 there.
            /// </summary>
            public enum EEndCause
            {
                InsufficientBalance,
                InvalidNumber,
                END_CAUSE_DESTINATION_OUT_OF_ORDER,
                END_CAUSE_INSUFFICIENT_CREDIT,
                END_CAUSE_BILLING_SYSTEM_FAILURE,
            };

            public CEnumField<EEndCause> m_eValue = new CEnumField<EEndCause>();
        }

        public EndCause ieEndCause = new EndCause();

        public class Reference : CIE
        {
            public CBoolField m_bReferenceOwner = new CBoolField();
            public CUIntField m_uiReference = new CUIntField();
        }

        public Reference ieReference = new Reference();

        public class ServiceProcessor : CIE
        {
            public CStringField m_sServiceProcessor = new CStringField();
        }

        public ServiceProcessor ieServiceProcessor = new ServiceProcessor();

        public class GatewaySpecifier : CIE
        {
            public CUIntField m_uGatewaySpecifier = new CUIntField();
        }

        public GatewaySpecifier ieGatewaySpecifier = new GatewaySpecifier();

        public class Dtmf : CIE
        {
            /// <summary>
            /// The digits travel as text, so one string can carry several tones.
            /// </summary>
            public CStringField m_sDtmf = new CStringField();
        }

        public Dtmf ieDtmf = new Dtmf();

        /// <summary>
        /// Has no fields; present means the tone is played to the called side only.
        /// </summary>
        public class DtmfGenerationBSideOnly : CIE
        {
        }

        public DtmfGenerationBSideOnly ieDtmfGenerationBSideOnly = new DtmfGenerationBSideOnly();

        #endregion
    }
}
