/*
 * Declares message layouts and a library version marker; apart from two shared singleton accessors
 * it holds no logic. VerificationServerMessage and VoipClientAndConnectionServerMessage derive
 * from CMessage. Each holds one public field per nested element type, and most of those element
 * types derive from CIE and hold typed fields such as CStringField, CEnumField<T> or
 * CMessageField<T>. Several elements wrap whole messages declared elsewhere in the Messages
 * namespace through CMessageField, so these classes nest other messages. VoipSignalingMessageV2
 * only groups enums. Many enums give explicit numbers with gaps and aliases, so the numbers, not
 * member order, define each value.
 */
using System;

using Cynotor.Enums;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Each m_ie field is typed by a nested element class of the same name. Inside this class those
    /// names resolve to the nested types, not to same-named types in an outer namespace.
    /// </summary>
    public class VerificationServerMessage : CMessage
    {
        public MessageType m_ieMessageType;
        public VerificationStatus m_ieVerificationStatus;
        public UserName m_ieUserName;
        public Password m_iePassword;
        public PhoneNumber m_iePhoneNumber;
        public EmailAddress m_ieEmailAddress;
        public Guid m_ieGuid;
        public WxxInfo m_ieWxxInfo;
        public ProductInfo m_ieProductInfo;
        public Label m_ieLabel;
        public VerificationTime m_ieVerificationTime;
        public VerificationCode m_ieVerificationCode;
        public Country m_ieCountry;
        public Language m_ieLanguage;
        public Result m_ieResult;
        public EndCause m_ieEndCause;
        /// <summary>
        /// Holds a repeated VerificationInfo element through CIEArray, while the fields around it
        /// hold a single element each.
        /// </summary>
        public CIEArray<VerificationInfo> m_ieVerificationInfo;
        public AllowedVerificationTypesForPayments m_ieAllowedVerificationTypesForPayments;
        public ProcessVersion m_ieProcessVersion;
        public Platform m_iePlatform;
        public ParseInfo m_ieParseInfo;
        public AlreadyVerified m_ieAlreadyVerified;
        public ErrorServerMessage m_ieErrorServerMessage;
        public TriggerType m_ieTriggerType;
        public Currency m_ieCurrency;
        public LineNumber m_ieLineNumber;
        /// <summary>
        /// Like m_ieVerificationInfo this is an array of elements, whereas
        /// m_ieAllowedVerificationTypesForPayments above holds one element with fixed Sms and
        /// Narrator flags.
        /// </summary>
        public CIEArray<AllowedVerificationTypes> m_ieAllowedVerificationTypes;
        public VerifiedPhonenumberList m_ieVerifiedPhonenumberList;
        public VerifiedEmailAddressList m_ieVerifiedEmailAddressList;


		/// <summary>
		/// Created once when the type is initialized. Every Instance read returns this same object,
		/// so a field set through it is seen by every other caller that uses Instance.
		/// </summary>
		private static VerificationServerMessage _instance = new VerificationServerMessage();
		public static VerificationServerMessage Instance
		{
			get { return _instance; }
		}

        /// <summary>
        /// Shared by VerificationInfo and AllowedVerificationTypes, which both store it through
        /// CEnumField. It is declared at class level so both nested types reach it without
        /// qualification.
        /// </summary>
        public enum EVerificationType
        {
            Unknown = 0,
            Sms = 1,
            Narrator = 2,
            Email = 3,
            PayPerCall = 4,
            UAV = 5,
            WhatsApp = 6
        }

        public class MessageType : CIE
        {
            /// <summary>
            /// Explicit values run 0 through 17 without gaps. The aliases below add names for 1, 2
            /// and 3 but no new values, so Enum.ToString on those values may return either the
            /// short name or the alias.
            /// </summary>
            public enum EMessageType
            {
                Unknown = 0,
                StartSmsVerify = 1,
                StartNarratorVerify = 2,
                ValidateVerification = 3,
                StartEmailVerify = 4,
                StartEmailRevocation = 5,
                StartEmailChange = 6,
                StartEmailNewAccount = 7,
                StartBonusQuery = 8,
                PayPerCall = 9,   // deprecated
                GetVerificationInfo = 10,
                GetAllowedVerificationTypesForPayments = 11,
                IsVerified = 12,
                ClearVerifiedNumbers = 13,
                SetVerifiedStatus = 14,
                StartVerifyRequest = 15,
                GetAllowedVerificationTypes = 16,
                ForgetGDPR = 17,

                // Other names of members above, with the same values.
                VERIFICATIONSERVER_SEND_SMS = StartSmsVerify,
                VERIFICATIONSERVER_MODULE_REQUEST_BY_NARRATOR = StartNarratorVerify,
                VERIFICATIONSERVER_VALIDATE_VERIFICATION_CODE = ValidateVerification,
            };

            /// <summary>
            /// Because aliases share values, a comparison with StartSmsVerify also matches a value
            /// that was set as VERIFICATIONSERVER_SEND_SMS.
            /// </summary>
            public CEnumField<EMessageType> m_eType;
        }

        public class VerificationStatus : CIE
        {
            /// <summary>
            /// Values run 0 through 12 without gaps. NarratorBegin and SmsBegin sit at 8 and 9,
            /// apart from the started and ended states at 1, 2, 4 and 5, so numeric order does not
            /// group states by channel.
            /// </summary>
            public enum EVerificationStatus
            {
                Unknown = 0,
                NarratorCallStarted = 1,
                NarratorCallEnded = 2,
                ValidateReady = 3,
                SmsStarted = 4,
                SmsEnded = 5,
                EmailVerificationStarted = 6,
                EmailRevoked = 7,
                NarratorBegin = 8,
                SmsBegin = 9,
                ForcedVerify = 10,
                AppStarted = 11,
                AppEnded = 12,
            };

            public CEnumField<EVerificationStatus> m_eStatus;
        }

        public class UserName : CIE
        {
            public CStringField m_sUsername;
        }

        public class Password : CIE
        {
            public CStringField m_sPassword;
        }

        public class PhoneNumber : CIE
        {
            public CStringField m_sNumber;
        }

        /// <summary>
        /// Its two fields are plain System.String values, not CStringField wrappers like the other
        /// text elements, so they are assigned and read directly.
        /// </summary>
        public class EmailAddress : CIE
        {
            public string m_sEmailAddress;
            public string m_sNewEmailAddress;
        }

        /// <summary>
        /// A 64-bit integer element. Its name hides System.Guid throughout
        /// VerificationServerMessage even though System is imported, so code in this class that
        /// needs the framework type must write System.Guid.
        /// </summary>
        public class Guid : CIE
        {
            public CInt64Field m_i64Guid;
        }

        public class WxxInfo : CIE
        {
            public CUIntField m_uiWxxCustomerNumber;
            public CUIntField m_uiWxxProductNumber;
        }

        public class ProductInfo : CIE
        {
            public CUIntField m_uiProduct;
            public CUIntField m_uiBrand;
        }

        public class Label : CIE
        {
            public CIntField m_iLabel;
        }

        public class VerificationTime : CIE
        {
            public CDateTimeField m_tVerificationTime;
        }

        public class VerificationCode : CIE
        {
            public CStringField m_sCode;
        }

        public class Country : CIE
        {
            public CIntField m_iCountry;
        }

        public class Language : CIE
        {
            public CStringField m_sLanguage;
        }

        /// <summary>
        /// Reports an outcome through four independent fields: a success flag, free text, and one
        /// value on each of the two enum scales below. Nothing in this type keeps the flag
        /// consistent with the enum values.
        /// </summary>
        public class Result : CIE
        {
            /// <summary>
            /// Codes are grouped by magnitude. Single digits are general, 100 to 109 are account
            /// checks on a number or user, 1000 to 1004 are narrator calls, 10000 and 10001 are
            /// SMS, and 100000 and 100001 are validation. 1001 is not defined, so casting 1001 to
            /// this enum gives a value with no name.
            /// </summary>
            public enum EResultCode
            {
                rcUnknown = 0,
                rcSuccess = 1,
                rcSystemError = 2,
                rcAlreadyVerified = 3, // deprecated use eVerificationResult
                rcNotMobileNumber = 4, // DEPRECATED USE eVerificationResult, do not raise this anymore. eVerificationResult.eNotMobileNumber
                rcThirdPartyError = 5,
                rcAccountCliInBlockedPrefixes = 100,
                rcAccountCliInBnrFraudBlock = 101,
                rcAccountCliInBlockedPRSPrefixes = 102,
                rcAccountCliInvalidNumber = 103,
                rcAccountCliVelocityExceeded = 104,
                rcAccountUsernameVelocityExceeded = 105,
                rcAccountLockVelocityExceeded = 106,
                rcAccountFraudDetectionByHitList = 107,
                rcAccountCliInGmsBlockedPrefixes = 108,
                rcAccountCliInvalidByCarrierResult = 109,
                rcNarratorFailedToStartCall = 1000, // DEPRECATED USE eVerificationResult, do not raise this anymore. eVerificationResult.eNarratorBusy
                rcNarratorConnectedNoCodePlayed = 1002, // DEPRECATED USE eVerificationResult, do not raise this anymore. eVerificationResult.eNarratorNoCodeAnnounced
                rcNarratorNoAnswer = 1003, // DEPRECATED USE eVerificationResult, do not raise this anymore. eVerificationResult.eNarratorNoanswer
                rcNarratorBusy = 1004,  // DEPRECATED USE eVerificationResult, do not raise this anymore. eVerificationResult.eNarratorBusy
                rcSmsNotMobileNumber = 10000, // DEPRECATED USE eVerificationResult, do not raise this anymore. eVerificationResult.eNotMobileNumber
                rcSmsFailed = 10001,  // DEPRECATED USE eVerificationResult, do not raise this anymore. eVerificationResult.eSmsFailed
                rcValidateInvalidCode = 100000, // DEPRECATED USE eVerificationResult, do not raise this anymore. eVerificationResult.eIncorrectCode
                rcValidateCodeNotFound = 100001,
            };

            /// <summary>
            /// Flat numbering from 0 to 20 without ranges. Several members match EResultCode
            /// members but with other numbers: NarratorBusy is 8 here while rcNarratorBusy is 1004,
            /// and IncorrectCode is 5 while rcValidateInvalidCode is 100000. A cast between the two
            /// enums therefore gives the wrong member.
            /// </summary>
            public enum EVerificationResult
            {
                Unknown = 0,
                ServerError = 1,
                CliBlocked = 2,
                Fraud = 3,
                VelocityExceeded = 4,
                IncorrectCode = 5,
                NarratorNoCodeAnnounced = 6,
                NarratorNoanswer = 7,
                NarratorBusy = 8,
                NarratorInvalidNumber = 9,
                NarratorDialingFailed = 10,
                NarratorUndefined = 11,
                NotMobileNumber = 12,
                SmsFailed = 13,
                InvalidSearchString = 14,
                InvalidPhoneNumber = 15,
                BonusReceived = 16,
                BonusNotReceived = 17,
                BonusDisabled = 18,
                AlreadyVerified = 19,
                ServiceProcessorServerError = 20,

                // Other names of members above, with the same values.
                INVALID_VERIFICATION_CODE = IncorrectCode,
                NOT_MOBILE_NUMBER = NotMobileNumber,
            };


            public CBoolField m_bSuccess;
            public CStringField m_sDescription;
            /// <summary>
            /// Holds an EVerificationResult value, which can be set as INVALID_VERIFICATION_CODE or
            /// as IncorrectCode with the same stored number 5.
            /// </summary>
            public CEnumField<EVerificationResult> m_eResult;
            public CEnumField<EResultCode> m_eResultCode;
        }

        public class EndCause : CIE
        {
            /// <summary>
            /// Values run 0 through 77 without gaps. Some names also appear in EVerificationResult
            /// with other numbers, for example BonusReceived is 54 here and 16 there, so the two
            /// enums match only by name, never by value.
            /// </summary>
            public enum EVerificationEndCause
            {
                Undefined = 0,
                Normal = 1,
                Busy = 2,
                NoAnswer = 3,
                NetworkFailure = 4,
                BalanceTooLow = 5,
                DestinationNotFree = 6,
                TimeLimitReached = 7,
                IpAddressCountryBlocked = 8,
                InvalidNumber = 9,
                NoChargeInfo = 10,
                WXXConditionRed = 11,
                WXXNoUserInfo = 12,
                NoRDCResponse = 13,
                WXXDayAmountExceeded = 14,
                WXXWeekAmountExceeded = 15,
                UserBlockedByIpAndMacAddress = 16,
                UserBlockedByIpAddress = 17,
                UserBlockedByMacAddress = 18,
                FreeTimeLimitReached = 19,
                TestTimeLimitReached = 20,
                SoundDeviceProblems = 21,
                ClientLoggedOff = 22,
                ClientStopped = 23,
                Rejected = 24,
                ClientSystemError = 25,
                CryptoError = 26,
                NoMediaReceived = 27,
                OtherPartyNotLoggedOn = 28,
                OtherPartyNotFound = 29,
                MaxFreeTrialCallsReached = 30,
                Answered = 31,
                P2PCommunicationImpossible = 32,
                UserBlockedByFraudDetection = 33,
                FairUsePolicyLimitReached = 34,
                DestinationNotSupported = 35,
                EmptyMessage = 36,
                MaxTariffExceeded = 37,
                RecordingLimitReached = 38,
                ClockError = 39,
                MaxScheduleOffset = 40,
                NoRouteFound = 41,
                SystemInMaintenance = 42,
                CarrierFailure = 43,
                SipCallNotAllowed = 44,
                InvalidVersion = 45,
                IpDdiPerHourExceeded = 46,
                ResellerBalanceTooLow = 47,
                UnsupportedFeature = 48, // Not a real EndCause, but used to indicate an unsupported feature
                Phone2PhoneUserLimitReached = 49,
                Phone2PhoneIPLimitReached = 50,
                NoResellerModuleResponse = 51,
                SMSTotalPerHourIpLimitReached = 52,
                SMSTotalPerHourUserLimitReached = 53,
                BonusReceived = 54,
                BonusNotReceived = 55,
                BonusDisabled = 56,
                LowCallerDownloadLimitReachedBnr = 57,
                LowCallerDownlandLimitReachedIP = 58,
                UserBlocked = 59,
                CallSetupTimeout = 60,
                NoCode = 61,
                WrongCode = 62,
                Disconnected = 63,
                DialingFailed = 64,
                DisplauncherProcessingError = 65,
                DtmfReceived = 66,
                CodeAnnounced = 67,
                NoCodeAnnounced = 68,
                VerifyVelocityExceeded = 69,
                TooManyAttempts = 70,
                NoTransactionFound = 71,
                TransactionOngoing = 72,
                NewVerifyAttempt = 73,
                RPSMSTotalPerHourLimitReached = 74,
                RPDemoSmsBlocked = 75,
                UserBlockedByWxxRings = 76,
                MediaTypeNotSupported = 77
            };

            public CEnumField<EVerificationEndCause> m_eEndCause;
        }

        /// <summary>
        /// Element type of the m_ieVerificationInfo array. Each entry pairs a phone number string
        /// with an EVerificationType, a date-time and a payment flag.
        /// </summary>
        public class VerificationInfo : CIE
        {
            public CStringField m_sPhoneNumber;
            public CEnumField<EVerificationType> m_eVerificationType;
            public CDateTimeField m_dtUtcVerificationTime;
            public CBoolField m_bValidForPayment;
        }

        /// <summary>
        /// Has flags only for Sms and Narrator, while EVerificationType also lists Email,
        /// PayPerCall, UAV and WhatsApp. The AllowedVerificationTypes array element can carry any
        /// EVerificationType value.
        /// </summary>
        public class AllowedVerificationTypesForPayments : CIE
        {
            public CBoolField m_bSms;
            public CBoolField m_bNarrator;
        }

        public class ProcessVersion : CIE
        {
            /// <summary>
            /// Numbered 0 through 35 without gaps. m_eProcess pairs one of these values with major,
            /// minor and build numbers held as unsigned ints.
            /// </summary>
            public enum EProcess
            {
                ptUnspecified = 0,
                ptClient = 1,
                ptConnectionServer = 2,
                ptUserServer = 3,
                ptQueryServer = 4,
                ptRuleServer = 5,
                ptSIPClient = 6,
                ptWebCallDirectTool = 7,
                ptSIPRegistration = 8,
                ptH323Client = 9,
                ptBulkSmsServer = 10,
                ptVICWebClient = 11,
                ptDisplauncher = 12,
                ptUserServerPortal = 13,
                ptVerificationServer = 14,
                ptServiceProcessor = 15,
                ptNgClientUnspecified = 16,
                ptVtpWindowsClient = 17,
                ptVtpiPhoneClient = 18,
                ptTcpiPhoneClient = 19,
                ptVtpAndroidClient = 20,
                ptTcpAndroidClient = 21,
                ptVtpSymbianClient = 22,
                ptTcpSymbianClient = 23,
                ptMobileRegistrationServer = 24,
                ptVtpBlackBerryClient = 25,
                ptTcpBlackBerryClient = 26,
                ptVtpWindowsPhone7Client = 27,
                ptTcpWindowsPhone7Client = 28,
                ptMobileClient = 29,
                ptNGService = 30,
                ptWindowsPhone8Client = 31,
                ptWindowsRTClient = 32,
                ptVtpWindowsPhone8Client = 33,
                ptVtpWindowsRTClient = 34,
                ptResellerModule = 35,

                // This client; the same value as ptClient.
                VCCB = ptClient,
            }

            public CEnumField<EProcess> m_eProcess;
            public CUIntField m_uiMajorVersion;
            public CUIntField m_uiMinorVersion;
            public CUIntField m_uiBuildVersion;
        }

        public class Platform : CIE
        {
            public CEnumField<EPlatform> m_ePlatform;
        }

        public class ParseInfo : CIE
        {
            public CStringField m_sRegex;
        }

        public class AlreadyVerified : CIE
        {
            public CBoolField m_bCheck;
        }

        public class ErrorServerMessage
        {
            /// <summary>
            /// Written as Messages.ErrorServerMessage because the enclosing nested class has the
            /// same name and would otherwise be chosen.
            /// </summary>
            public CMessageField<Messages.ErrorServerMessage> m_cMessage;
        }

        public class TriggerType : CIE
        {
            /// <summary>
            /// No explicit values, so C# assigns eCallerId 0 and ePayment 1. A member inserted
            /// before ePayment would change ePayment's number.
            /// </summary>
            public enum ETriggerType
            {
                eCallerId,
                ePayment
            }

            public CEnumField<ETriggerType> m_eTriggerType;
        }

        /// <summary>
        /// Carries two separate integer currency values, one for the line and one for the label, so
        /// both can differ within one message.
        /// </summary>
        public class Currency : CIE
        {
            public CIntField m_iLineCurrency;
            public CIntField m_iLabelCurrency;
        }

        public class LineNumber : CIE
        {
            public CStringField m_sNumber;
        }

        /// <summary>
        /// Element type of the m_ieAllowedVerificationTypes array. Each entry pairs an
        /// EVerificationType with an allowed flag and a text.
        /// </summary>
        public class AllowedVerificationTypes : CIE
        {
            public CStringField m_sVerificationDescriptionMyAccount;
            public CEnumField<EVerificationType> m_eVerificationType;
            public CBoolField m_bVerificationAllowed;
        }

        /// <summary>
        /// Holds any number of phone numbers as a CFieldArray of CStringField, a list of plain
        /// fields rather than a CIEArray of elements.
        /// </summary>
        public class VerifiedPhonenumberList : CIE
        {
            public CFieldArray<CStringField> m_aVerifiedPhonenumbers;
        }

        public class VerifiedEmailAddressList : CIE
        {
            public CFieldArray<CStringField> m_aVerifiedEmailAddresses;
        }
    }

    /// <summary>
    /// Envelope whose elements mostly wrap one whole message each through a CMessageField.
    /// VCCBVersion, OverruleClientPublicIpAddress, AckRequest and AckResponse hold fields of their
    /// own instead or none at all.
    /// </summary>
    public class VoipClientAndConnectionServerMessage : CMessage
    {
        public UserAccountMessage ieUserAccountMessage;
        public CallControlMessage ieCallControlMessage;
        public CPhone2PhoneMessage iePhone2PhoneMessage;
        public LocalAccessMessage ieLocalAccessMessage;
        public SmsMessage ieSmsMessage;
        public VCCBVersion ieVCCBVersion;
        public AckRequest ieAckRequest;
        public AckResponse ieAckResponse;
        public PortalMessage iePortalMessage;
        public OverruleClientPublicIpAddress ieOverruleClientPublicIpAddress;
        public ErrorServerMessage ieErrorServerMessage;

		/// <summary>
		/// Target-typed new creates the same kind of eagerly built, single shared object that
		/// VerificationServerMessage.Instance returns.
		/// </summary>
		private static VoipClientAndConnectionServerMessage _instance = new ();
		public static VoipClientAndConnectionServerMessage Instance
		{
			get { return _instance; }
		}

        public class UserAccountMessage : CIE
        {
            /// <summary>
            /// Written as Messages.UserAccountMessage because the enclosing nested class of the
            /// same name would otherwise be chosen. The same holds for CallControlMessage,
            /// SmsMessage, PortalMessage and ErrorServerMessage below.
            /// </summary>
            public CMessageField<Messages.UserAccountMessage> Message;
        }

        public class CallControlMessage : CIE
        {
            public CMessageField<Messages.CallControlMessage> Message;
        }

        /// <summary>
        /// The nested class carries a C prefix, so the inner Phone2PhoneMessage reference resolves
        /// to the outer type without a namespace prefix.
        /// </summary>
        public class CPhone2PhoneMessage : CIE
        {
            public CMessageField<Phone2PhoneMessage> Message;
        }

        public class LocalAccessMessage : CIE
        {
            /// <summary>
            /// The element is named LocalAccessMessage but wraps a GsmProxyMessage. The names
            /// differ, so no qualification is needed.
            /// </summary>
            public CMessageField<GsmProxyMessage> Message;
        }

        public class SmsMessage : CIE
        {
            public CMessageField<Messages.SmsMessage> Message;
        }

        public class VCCBVersion : CIE
        {
            /// <summary>
            /// Holds two signed ints, declared max first and min second.
            /// </summary>
            public CIntField m_iVersionMax;
            public CIntField m_iVersionMin;
        }

        /// <summary>
        /// Declares no fields of its own, and neither does AckResponse below.
        /// </summary>
        public class AckRequest : CIE
        {
        }

        public class AckResponse : CIE
        {
        }

        public class PortalMessage : CIE
        {
            public CMessageField<Messages.PortalMessage> Message;
        }

        public class OverruleClientPublicIpAddress : CIE
        {
            [BackwardsCompatible]  public CIPv64AddressField Address;
        }

        public class ErrorServerMessage : CIE
        {
            public CMessageField<Messages.ErrorServerMessage> mMessage;
        }
    }

    /// <summary>
    /// Not a CMessage: it only groups two enums. EMessageType defines just mtInvalid = 0.
    /// </summary>
    public class VoipSignalingMessageV2
    {
        public enum EMessageType
        {
            mtInvalid = 0
        };

        /// <summary>
        /// Numbers are explicit and skip 17 and 24 to 28, so the member count does not give the
        /// highest value. Casting 17 yields a value with no name.
        /// </summary>
        public enum EResult
        {
            resUnknown = 0,
            resSuccess = 1,
            resUserAlreadyExists = 2,
            resUserNotFound = 3,
            resServerError = 4,
            resDatabaseInaccessible = 5,
            resMaxContactsLimitReached = 6,
            resUserNotLoggedOn = 7,
            resInvalidUserName = 8,
            resInvalidPassword = 9,
            resInvalidProduct = 10,
            resInvalidBrand = 11,
            resInvalidSearchString = 12,
            resUnsupportedFeature = 13,
            resServerTimeout = 14,
            resInvalidClientVersion = 15,
            resConnectionDisabled = 16, // V1BigWin, V1Wxx, MobileClient
            resRegisterDeniedEmailAlreadyRegistered = 18,
            resRegisterDeniedCountryBlocked = 19,
            resRegisterDeniedCountryNotFound = 20,
            resRegisterDeniedIpNotMatchedToCountry = 21,
            resRegisterDeniedTooManyRegistrations = 22,
            resRegisterDeniedUserBlockedByIpAndMacAddress = 23,
            resServerTooBusy = 29,
            resClientError = 30,
            resCallForwarded = 31,
            resRegisterDeniedTooManyRegistrationsOnUniqueId = 32,
            resRegisterDeniedUserBlockedByUniqueId = 33,
            resInvalidVerificationCode = 34,
            resInvalidGroupName = 35,
            resMaxGroupsLimitReached = 36,
            resMaxGroupLevelLimitReached = 37,
            resGroupNotEmpty = 38,
            resSelfDestruct = 39,
            resInvalidPassword_TooShort = 40,
            resInvalidPassword_SameAsUsername = 41,
            resInvalidPassword_AllSameChars = 42,
            resInvalidPassword_OnlyIncDecrRange = 43,
            resInvalidPassword_ReservedWord = 44,
            resFailed = 45,
            resScheduled = 46,
            resInvalidGroupNumber = 47,
            resInvalidPhonenumber = 48,
            resFreeTrail = 49,
            resAccountDisabled = 50,
            resInvalidPasswordLastChance = 51,
            resInvalidPasswordLockedOut = 52,
            resFreeTrailNoUserInfo = 53,
            resInvalidEmailAddress = 54,
            resMobileVerified = 55,
            resNoCarrierAvailable = 56,
            resInvalidWxxProduct = 57,
            resVerifyVelocityExceeded = 58,
            resMaxPhonenumbersInUse = 59,
            resFixPhoneVerified = 60,
            resProhibited = 61,
            resFraud = 62,
            resFailedConnected = 63,
            resFailedNotConnected = 64,
            resPhoneByNarratorVerified = 65,
            resConnected = 66,
            resBanned = 67,
            resInvalidPrBrWxxCombi = 68,
            resEmailAddressTooLong = 69,
            resIpBlocked = 70,
            resVelocityExceeded = 71,
            resDisallowedByRuleProcessor = 72,
            resSIPDisallowed = 73,
            resInvalidClientType = 74,
            resPincodeUnableToValidate = 75,
            resPincodeNotValid = 76,
            resPincodeBlocked = 77,
            resPincodeRequired = 78,
            resPincodeUnhandled = 79,
            resTwoFactorAuthenticationRequired = 80,
            resTwoFactorAuthenticationFailed = 81,
        };
    }
}

namespace Messages.Version
{
    /// <summary>
    /// Both members are const, so their values are copied into each assembly that reads them when
    /// that assembly is built. A change to LIBRARY_VERSION reaches such readers only after they are
    /// rebuilt.
    /// </summary>
    public class VersionInfo
    {
        public const string LIBRARY_NAME = "cynotor.messages";
        public const int LIBRARY_VERSION = 130;
    }
}
