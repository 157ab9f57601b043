/*
 * Client-side phone number entry for a user account, built from the account message by implicit
 * conversion, duplicated through Copy, and shown as text by VerifiedString.
 */
using static Messages.UserAccountMessage;
using Cynotor.Ng.Messaging;


namespace Cynotor.Vccb.Account.Profile
{
    public class PhoneNrInfo
    {
        public enum EPhoneNrType
        {
            Unspecified = 0,
            Home,
            Office,
            Mobile,
            Voip,
            Fax,
            VoipIn = 10
        }

        /// <summary>
        /// CallerId is not set here, so converted entries start with CallerId false; m_ePhoneNrType
        /// is read through .Value.
        /// </summary>
        public static implicit operator PhoneNrInfo( Messages.UserAccountMessage.PhoneNrInfo source )
        {
            return new PhoneNrInfo
            {
                PhoneNrType = source.m_ePhoneNrType.Value.Convert(),
                PhoneNr = source.m_sPhoneNr,
                Verified = source.m_bVerified
            };
        }

        /// <summary>
        /// Returns a new instance on every read, so edits to the result leave this one unchanged.
        /// </summary>
        public PhoneNrInfo Copy => new PhoneNrInfo
        {
            PhoneNrType = PhoneNrType,
            PhoneNr = PhoneNr,
            Verified = Verified,
            CallerId = CallerId
        }; // Never null

        public EPhoneNrType PhoneNrType { get; set; }
        public string PhoneNr { get; set; }
        public bool Verified { get; set; }

        public bool CallerId { get; set; }



        public string VerifiedString
        {
            get
            {
                // VoipIn numbers show empty text whatever Verified holds.
                if (PhoneNrType == EPhoneNrType.VoipIn)
                {
                    return "";
                }
                if (!Verified)
                {
                    return "not verified";
                }
                return "verified";
            }
        }
    }
}
