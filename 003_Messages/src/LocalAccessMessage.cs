/*
 * Describes the local access check: the request carries a phone number and an ISO country, and the
 * reply says whether the check ran and whether local access is allowed. Each element holds one
 * field, and Instance returns the shared message object.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Asks the local access server whether a number may be called through local access.
    /// </summary>
    public class LocalAccessMessage : CMessage
    {
        #region construction

        static LocalAccessMessage _instance = new LocalAccessMessage();

        public static LocalAccessMessage Instance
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
                LOCALACCESS_MODULE_CHECK_ALLOWED,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class PhoneNumber : CIE
        {
            public CStringField Value = new CStringField();
        }

        public PhoneNumber iePhoneNumber = new PhoneNumber();

        public class IsoCountryCode : CIE
        {
            public CEnumField<Cynotor.Ng.Misc.NumberPlan.ECountry> Value = new CEnumField<Cynotor.Ng.Misc.NumberPlan.ECountry>();
        }

        public IsoCountryCode ieIsoCountryCode = new IsoCountryCode();

        /// <summary>
        /// Success and Allowed are separate elements, so a reply can report a check that ran and
        /// still say access is not allowed.
        /// </summary>
        public class Result : CIE
        {
            public CBoolField Success = new CBoolField();
        }

        public Result ieResult = new Result();

        public class LocalAccessAllowed : CIE
        {
            public CBoolField Allowed = new CBoolField();
        }

        public LocalAccessAllowed ieLocalAccessAllowed = new LocalAccessAllowed();

        #endregion
    }
}
