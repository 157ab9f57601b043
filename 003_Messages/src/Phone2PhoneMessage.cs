/*
 * Describes the callback call exchange: connect request and confirm, release, and ringing and
 * connect notices for the local and remote parties, together with a call id, the two numbers, the
 * caller id and its restriction, the charges for each leg and how the call ended. Each element is
 * a nested CIE class, one object of each is created on the message, and Instance returns the
 * shared object built when the type is first used.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// A callback call: the server calls the A number, then the B number, and connects the two.
    /// Charges are in millionths of the currency unit.
    /// </summary>
    public class Phone2PhoneMessage : CMessage
    {
        #region construction

        static Phone2PhoneMessage _instance = new Phone2PhoneMessage();

        public static Phone2PhoneMessage Instance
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
            /// Nine members valued 0 to 8. The last three, REMOTE_PARTY_CONNECT_NTF,
            /// REMOTE_PARTY_RINGING_NTF and REMOTE_PARTY_CONNECT_IND, are 6, 7 and 8, so the remote
            /// connect notice comes before remote ringing while the local ones run ringing 4 and
            /// then connect 5.
            /// </summary>
            public enum EMessageType
            {
                MESSAGE_TYPE_CONNECT_REQ,
                MESSAGE_TYPE_CONNECT_CFM,
                MESSAGE_TYPE_CALL_RELEASE_REQ,
                MESSAGE_TYPE_CALL_RELEASE_IND,
                MESSAGE_TYPE_LOCAL_PARTY_RINGING_NTF,
                MESSAGE_TYPE_LOCAL_PARTY_CONNECT_NTF,
                MESSAGE_TYPE_REMOTE_PARTY_CONNECT_NTF,
                MESSAGE_TYPE_REMOTE_PARTY_RINGING_NTF,
                MESSAGE_TYPE_REMOTE_PARTY_CONNECT_IND,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class CallId : CIE
        {
            public CUIntField m_uiId = new CUIntField();
        }

        public CallId ieCallId = new CallId();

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

        public class CallerID : CIE
        {
            public CStringField m_sCallerID = new CStringField();
        }

        public CallerID ieCallerID = new CallerID();

        /// <summary>
        /// Has no fields; present means the caller id must not be shown.
        /// </summary>
        public class CallerIDPresentationRestricted : CIE
        {
        }

        public CallerIDPresentationRestricted ieCallerIDPresentationRestricted = new CallerIDPresentationRestricted();

        public class ServiceProcessor : CIE
        {
            public CStringField m_sServiceProcessor = new CStringField();
        }

        public ServiceProcessor ieServiceProcessor = new ServiceProcessor();

        /// <summary>
        /// These charges are unsigned 64-bit, unlike the signed charges of the signaling message; a
        /// setup charge of 500000 is half a unit. A and B each get their own element with the same
        /// two fields.
        /// </summary>
        public class ChargeInfoA : CIE
        {
            public CUInt64Field m_ui64SetupCharge = new CUInt64Field();
            public CUInt64Field m_ui64Tariff = new CUInt64Field();
        }

        public ChargeInfoA ieChargeInfoA = new ChargeInfoA();

        public class ChargeInfoB : CIE
        {
            public CUInt64Field m_ui64SetupCharge = new CUInt64Field();
            public CUInt64Field m_ui64Tariff = new CUInt64Field();
        }

        public ChargeInfoB ieChargeInfoB = new ChargeInfoB();

        public class EndCause : CIE
        {
            /// <summary>
            /// END_CAUSE_NORMAL_END is 0 and END_CAUSE_NO_P2P_SERVICE_PROFILE 7. Names shared with
            /// the signaling message's end causes have other values there: DESTINATION_OUT_OF_ORDER
            /// is 4 here and 2 there.
            /// </summary>
            public enum EEndCause
            {
                END_CAUSE_NORMAL_END,
                END_CAUSE_USER_BUSY,
                END_CAUSE_NO_USER_RESPONDING,
                END_CAUSE_SYSTEM_FAILURE,
                END_CAUSE_DESTINATION_OUT_OF_ORDER,
                END_CAUSE_INSUFFICIENT_CREDIT,
                END_CAUSE_BILLING_SYSTEM_FAILURE,
                END_CAUSE_NO_P2P_SERVICE_PROFILE,
            };

            public CEnumField<EEndCause> m_eEndCause = new CEnumField<EEndCause>();
        }

        public EndCause ieEndCause = new EndCause();

        /// <summary>
        /// Which side hung up when a call ends normally.
        /// </summary>
        public class CEndLocation : CIE
        {
            /// <summary>
            /// END_LOCATION_LOCAL_PBX is 0 and END_LOCATION_LOCAL_USER 1.
            /// </summary>
            public enum EEndLocation
            {
                END_LOCATION_LOCAL_PBX,
                END_LOCATION_LOCAL_USER,
            };

            public CEnumField<EEndLocation> m_eEndLocation = new CEnumField<EEndLocation>();
        }

        public CEndLocation ieEndLocation = new CEndLocation();

        #endregion
    }
}
