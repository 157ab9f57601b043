/*
 * Defines one message kind as a CMessage subclass. An EMessageType field says which exchange a
 * message belongs to, and the remaining public fields are information elements. Each element is a
 * small CIE subclass built from typed field objects (strings, booleans, integers, enums, an IP
 * address), or an array of such elements. Every element object is created along with the message,
 * so each instance holds one element object of each kind. A single instance is built when the
 * class is first used and returned by Instance, so every caller reading it shares the same element
 * objects.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Everything about the user's account between the client and the user server: logon, account
    /// creation, phone numbers and their verification, contacts, balance, labels and feedback.
    /// </summary>
    public class UserAccountMessage : CMessage
    {

        #region enums

        /// <summary>
        /// Members take implicit values from 0 in declaration order (eConnectionParameters 0,
        /// eAddVoipContact 1, … ClientPhoneNrVerificationResult 21), so inserting or reordering a
        /// member shifts the value of every member after it.
        /// </summary>
        public enum EMessageType
        {
            eConnectionParameters,
            eAddVoipContact,
            eUpdateVoipContact,
            eRemoveVoipContact,
            eClientSettings,
            eVoipClientContacts,
            eLogonRequest,
            eLogonRequestReply,
            eLogonResponse,
            eLogonResponseReply,
            eFacebookLogonRequest,
            eGetBalanceResponse,
            eGetLabelsResponse,
            Create,
            CreateResponse,
            LabelQuery,
            RequestCodeProgress,
            SendFeedbackRequest,
            SetPhoneNrsRequest,
            VerifyOtherByCallRequest,
            VerifyOtherByCodeRequest,
            ClientPhoneNrVerificationResult,
        };

        /// <summary>
        /// Values run 0 to 7 in declaration order; Result carries one of them in m_eError beside
        /// the m_bSuccess flag and the free-text m_sError.
        /// </summary>
        public enum EError
        {
            DialingFailed,
            NoAnswer,
            NumberBusy,
            TooManyAttempts,
            NumberNonexistant,
            SMSSendingFailed,
            UserCancelled,
            InvalidVerificationCode,
        };

        #endregion

        #region construction

        /// <summary>
        /// Built by the static field initializer before Instance can be read, so Instance never
        /// returns null; nothing replaces or resets it, and all its element objects are shared by
        /// whoever uses it.
        /// </summary>
        static UserAccountMessage _instance = new UserAccountMessage();

        public static UserAccountMessage Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region IE's

        /// <summary>
        /// Holds only the selector; ieMessageType is the one element of this kind in each message.
        /// </summary>
        public class MessageType : CIE
        {
            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        /// <summary>
        /// eAllowed and eNotAllowed answer a logon request; Success answers an account creation.
        /// </summary>
        public class UserResponse : CIE
        {
            /// <summary>
            /// Values are eAllowed 0, eNotAllowed 1, Success 2 in declaration order.
            /// </summary>
            public enum EResponse
            {
                eAllowed,
                eNotAllowed,
                Success,
            };

            public CEnumField<EResponse> m_eResponse = new CEnumField<EResponse>();
            /// <summary>
            /// Free text sent next to the response code.
            /// </summary>
            public CStringField m_sDescription = new CStringField();
        }

        public UserResponse ieUserResponse = new UserResponse();

        /// <summary>
        /// The server's nonce and timer tick, which the password digest of the logon response is
        /// taken over.
        /// </summary>
        public class PasswordNonce : CIE
        {
            public CStringField m_cNonceValue = new CStringField();
            /// <summary>
            /// Unsigned 64-bit, kept beside the nonce string.
            /// </summary>
            public CUInt64Field m_uc64TimerTick = new CUInt64Field();
        }

        public PasswordNonce iePasswordNonce = new PasswordNonce();

        public class Result : CIE
        {
            public CBoolField m_bSuccess = new CBoolField();
            public CStringField m_sError = new CStringField();
            public CEnumField<EError> m_eError = new CEnumField<EError>();
        }

        public Result ieResult = new Result();

        public class UserName : CIE
        {
            public CStringField m_sUserName = new CStringField();
        }

        public UserName ieUserName = new UserName();

        public class DisplayName : CIE
        {
            public CStringField m_sDisplayName = new CStringField();
        }

        public DisplayName ieDisplayName = new DisplayName();

        public class WxxInfo : CIE
        {
            public CUIntField m_iWxxProductNr = new CUIntField();
        }

        public WxxInfo ieWxxInfo = new WxxInfo();

        public class PhoneNrInfo : CIE
        {
            public CStringField m_sPhoneNr = new CStringField();
            public CBoolField m_bVerified = new CBoolField();
            /// <summary>
            /// Borrows the phone number type enum from VoipClientContact, declared further down; C#
            /// lets a nested type be used before its declaration.
            /// </summary>
            public CEnumField<VoipClientContact.EPhoneNrType> m_ePhoneNrType = new CEnumField<VoipClientContact.EPhoneNrType>();
        }

        /// <summary>
        /// Unlike iePhoneNrs, each element here also carries a verified flag.
        /// </summary>
        public CIEArray<PhoneNrInfo> iePhoneNrInfo = new CIEArray<PhoneNrInfo>();

        public class VoipInNr : CIE
        {
            public CStringField m_sPhoneNr = new CStringField();
        }

        public VoipInNr ieVoipInNr = new VoipInNr();

        public class Country : CIE
        {
            /// <summary>
            /// A signed integer, not an enum, so any number passes through unchecked by this class.
            /// </summary>
            public CIntField m_iCountry = new CIntField();
        }

        public Country ieCountry = new Country();

        /// <summary>
        /// The services this account may use.
        /// </summary>
        public class Options : CIE
        {
            /// <summary>
            /// Each service is a separate boolean, so any combination of the five can be carried.
            /// </summary>
            public CBoolField m_bVoipCall = new CBoolField();
            public CBoolField m_bLocalAccess = new CBoolField();
            public CBoolField m_bPhone2Phone = new CBoolField();
            public CBoolField m_bSMS = new CBoolField();
            public CBoolField m_bCallerID = new CBoolField();
        }

        public Options ieOptions = new Options();

        public class PublicAddress : CIE
        {
            public CIpAddressField m_cPublicAddress = new CIpAddressField();
        }

        public PublicAddress iePublicAddress = new PublicAddress();

        public class Balance : CIE
        {
            /// <summary>
            /// Signed 64-bit, so a negative balance can be carried; the unit is set only by the
            /// currency string beside it.
            /// </summary>
            public CInt64Field m_i64Balance = new CInt64Field();
            public CStringField m_sCurrency = new CStringField();
        }

        public Balance ieBalance = new Balance();

        public class FacebookAccessProperties : CIE
        {
            public CStringField m_sAccessToken = new CStringField();
            public CStringField m_sUserId = new CStringField();
        }

        public FacebookAccessProperties ieFacebookAccessProperties = new FacebookAccessProperties();

        public class VersionInformation : CIE
        {
            public CStringField m_sApplicationId = new CStringField();
            public CUIntField m_uiMajor = new CUIntField();
            public CUIntField m_uiMinor = new CUIntField();
            public CUIntField m_uiBuild = new CUIntField();
            /// <summary>
            /// Uses the shared Cynotor.Enums.EPlatform, which declares only CSharp (0).
            /// </summary>
            public CEnumField<Cynotor.Enums.EPlatform> m_ePlatform = new CEnumField<Cynotor.Enums.EPlatform>();
        }

        public VersionInformation ieVersionInformation = new VersionInformation();

        public class ApplicationInfo : CIE
        {
            /// <summary>
            /// Name and version are free strings here, unlike the numeric major, minor and build of
            /// VersionInformation.
            /// </summary>
            public CStringField m_sName = new CStringField();
            public CStringField m_sVersion = new CStringField();
        }

        public ApplicationInfo ieApplicationInfo = new ApplicationInfo();

        /// <summary>
        /// The members of EConnectionType are the host's to give (IMisc.GetConnectionType).
        /// </summary>
        public class ConnectionType : CIE
        {
            /// <summary>
            /// Declared with no members; C# still lets any int be cast to it, so a value stored
            /// here has no name and prints as its number.
            /// </summary>
            public enum EConnectionType
            {
            };

            public CEnumField<EConnectionType> m_eConnectionType = new CEnumField<EConnectionType>();
            public CStringField m_sDescription = new CStringField();
        }

        public ConnectionType ieConnectionType = new ConnectionType();

        public class DeviceIdentifier : CIE
        {
            public CStringField m_sDeviceIdentifier = new CStringField();
        }

        public DeviceIdentifier ieDeviceIdentifier = new DeviceIdentifier();

        public class DevicePlatformInformation : CIE
        {
            public CStringField m_sVersion = new CStringField();
        }

        public DevicePlatformInformation ieDevicePlatformInformation = new DevicePlatformInformation();

        public class DeviceModelInformation : CIE
        {
            public CStringField m_sModel = new CStringField();
        }

        public DeviceModelInformation ieDeviceModelInformation = new DeviceModelInformation();

        /// <summary>
        /// The members of ELanguageType are the host's to give (IMisc.GetLanguages).
        /// </summary>
        public class Language : CIE
        {
            /// <summary>
            /// Empty like EConnectionType: values are cast numbers and print as numbers.
            /// </summary>
            public enum ELanguageType
            {
            };

            public CEnumField<ELanguageType> m_eLanguageType = new CEnumField<ELanguageType>();
            /// <summary>
            /// The application's language and the device's language are carried separately.
            /// </summary>
            public CStringField m_sAppLanguage = new CStringField();
            public CStringField m_sDeviceLanguage = new CStringField();
        }

        public Language ieLanguage = new Language();

        public class UserInfo : CIE
        {
            /// <summary>
            /// Name and password travel together in this element, apart from the UserName element.
            /// </summary>
            public CStringField m_cUserName = new CStringField();
            public CStringField m_cPassword = new CStringField();
        }

        public UserInfo ieUserInfo = new UserInfo();

        public class TwoFactorAuthenticationCapabilities : CIE
        {
            /// <summary>
            /// A single flag for phone number as a second factor.
            /// </summary>
            public CBoolField m_bPhoneNumber = new CBoolField();
        }

        public TwoFactorAuthenticationCapabilities ieTwoFactorAuthenticationCapabilities = new TwoFactorAuthenticationCapabilities();

        /// <summary>
        /// One contact of the user, handed to the host (IContacts.AddContact). Its phone number
        /// types are the ones the rest of this message uses.
        /// </summary>
        public class VoipClientContact : CIE
        {
            /// <summary>
            /// Unspecified is 0, the default value of the enum type, so an unset type reads as
            /// Unspecified; the others follow as 1 to 5.
            /// </summary>
            public enum EPhoneNrType
            {
                Unspecified,
                Home,
                Office,
                Mobile,
                Voip,
                Fax,
            };

            public CStringField m_sName = new CStringField();
            public CStringField m_sPhoneNr = new CStringField();
            public CEnumField<EPhoneNrType> m_ePhoneNrType = new CEnumField<EPhoneNrType>();
        }

        /// <summary>
        /// Each element holds its own name, number and type.
        /// </summary>
        public CIEArray<VoipClientContact> ieaVoipClientContact = new CIEArray<VoipClientContact>();

        /// <summary>
        /// A number to store or verify. Its own class, not PhoneNrInfo, because an array is known
        /// on the wire by the name of its element class.
        /// </summary>
        public class PhoneNr : CIE
        {
            public CStringField m_sPhoneNr = new CStringField();
            /// <summary>
            /// Same type enum as PhoneNrInfo, but without the verified flag.
            /// </summary>
            public CEnumField<VoipClientContact.EPhoneNrType> m_ePhoneNrType = new CEnumField<VoipClientContact.EPhoneNrType>();
        }

        public CIEArray<PhoneNr> iePhoneNrs = new CIEArray<PhoneNr>();

        public class VerificationCode : CIE
        {
            public CStringField m_sVerificationCode = new CStringField();
        }

        public VerificationCode ieVerificationCode = new VerificationCode();

        public class LabelInfo : CIE
        {
            /// <summary>
            /// Three unsigned numbers and a description per label entry.
            /// </summary>
            public CUIntField m_uiProduct = new CUIntField();
            public CUIntField m_uiBrand = new CUIntField();
            public CUIntField m_uiWxxProduct = new CUIntField();
            public CStringField m_sDescription = new CStringField();
        }

        public CIEArray<LabelInfo> ieLabelInfo = new CIEArray<LabelInfo>();

        public class EmailAddress : CIE
        {
            public CStringField m_sEmailAddress = new CStringField();
        }

        public EmailAddress ieEmailAddress = new EmailAddress();

        /// <summary>
        /// The request number of the client's request, given back in the answer.
        /// </summary>
        public class ClientReference : CIE
        {
            /// <summary>
            /// Unsigned request number; see the summary for how it is used.
            /// </summary>
            public CUIntField m_uiRequestNr = new CUIntField();
        }

        public ClientReference ieClientReference = new ClientReference();

        /// <summary>
        /// The members of EIssueType are the host's to give (SendFeedback takes it as an int).
        /// </summary>
        public class Feedback : CIE
        {
            public enum EApplicationType
            {
                /// <summary>
                /// Values 0 to 2 in declaration order.
                /// </summary>
                MOBILEVOIP,
                SOFTDIALER,
                MOBICALLS,
            };

            /// <summary>
            /// Empty, so an issue type arrives as a cast number.
            /// </summary>
            public enum EIssueType
            {
            };

            public CEnumField<EApplicationType> m_eApplicationType = new CEnumField<EApplicationType>();
            public CStringField m_sUserName = new CStringField();
            /// <summary>
            /// User name is repeated here inside the feedback element, separate from ieUserName.
            /// </summary>
            public CStringField m_sUserFeedBack = new CStringField();
            public CEnumField<EIssueType> m_eIssueType = new CEnumField<EIssueType>();
        }

        public Feedback ieFeedback = new Feedback();

        #endregion
    }
}
