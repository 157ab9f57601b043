/*
 * Extension methods that translate phone number types in both directions between the message-layer
 * contact enum and the Vccb PhoneNrInfo enum. Home, Mobile, Office, Voip and Fax map by name. Any
 * other value, including Unspecified, maps to Unspecified, so a round trip keeps those five values
 * and collapses everything else into Unspecified.
 */
using System;
using Cynotor.Vccb.Account.Profile;
using Messages;

namespace Cynotor.Vccb
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Map the UserAccountMessage enum to the Vccb enum
        /// </summary>
        /// <param name="phonenrtype"></param>
        /// <returns></returns>
        static public PhoneNrInfo.EPhoneNrType Convert(this UserAccountMessage.VoipClientContact.EPhoneNrType phonenrtype)
        {
            // Called as value.Convert() on a message contact type; the default branch absorbs any
            // value without a named case instead of throwing.
            switch (phonenrtype)
            {
                case UserAccountMessage.VoipClientContact.EPhoneNrType.Home:   return PhoneNrInfo.EPhoneNrType.Home;
                case UserAccountMessage.VoipClientContact.EPhoneNrType.Mobile: return PhoneNrInfo.EPhoneNrType.Mobile;
                case UserAccountMessage.VoipClientContact.EPhoneNrType.Office: return PhoneNrInfo.EPhoneNrType.Office;
                case UserAccountMessage.VoipClientContact.EPhoneNrType.Voip:   return PhoneNrInfo.EPhoneNrType.Voip;
                case UserAccountMessage.VoipClientContact.EPhoneNrType.Fax:    return PhoneNrInfo.EPhoneNrType.Fax;
                default:                                 return PhoneNrInfo.EPhoneNrType.Unspecified;
            }
        }
        /// <summary>
        /// Map the Vccb enum to the UserAccountMessage enum
        /// </summary>
        /// <param name="phonenrtype"></param>
        /// <returns></returns>
        static public UserAccountMessage.VoipClientContact.EPhoneNrType Convert(this PhoneNrInfo.EPhoneNrType phonenrtype)
        {
            // Inverse of the mapping above; the same five named values pass through unchanged, and
            // anything else becomes the message enum's Unspecified.
            switch(phonenrtype)
            {
                case PhoneNrInfo.EPhoneNrType.Home:   return UserAccountMessage.VoipClientContact.EPhoneNrType.Home;
                case PhoneNrInfo.EPhoneNrType.Mobile: return UserAccountMessage.VoipClientContact.EPhoneNrType.Mobile;
                case PhoneNrInfo.EPhoneNrType.Office: return UserAccountMessage.VoipClientContact.EPhoneNrType.Office;
                case PhoneNrInfo.EPhoneNrType.Voip:   return UserAccountMessage.VoipClientContact.EPhoneNrType.Voip;
                case PhoneNrInfo.EPhoneNrType.Fax:    return UserAccountMessage.VoipClientContact.EPhoneNrType.Fax;
                default:                              return UserAccountMessage.VoipClientContact.EPhoneNrType.Unspecified;
            }
        }
    }
}
