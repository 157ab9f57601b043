/*
 * Declares one message class for the messaging framework: enums for message kinds, result codes
 * and statuses, and nested CIE classes that each wrap one or more typed fields, with one public
 * ie-prefixed field per element on the message. Callers set the fields they need on an instance.
 * Clone copies a message by encoding it and decoding the buffer into a new instance. Instance
 * exposes one shared object. Several nested names (EVerifyType, EUserStatus, Version, Guid,
 * ErrorServerMessage) hide outer or framework names, so the type a field uses depends on where
 * that field is declared.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Encode, Decode, EncodedBuffer and EncodedBufferSize, used in Clone, are inherited from
    /// CMessage and are not declared in this class.
    /// </summary>
    public class UserServerMessage : CMessage
    {

        #region enums

        /// <summary>
        /// Most members have no initializer and take the previous value plus one, so adding a
        /// member anywhere above a pinned value shifts the number of every later member up to that
        /// pin.
        /// </summary>
        public enum EMessageType
        {
            /// <summary>
            /// Counting from zero: mtSyncDataRequest is 1, mtVerificationServerMessage is 6,
            /// mtAddPhoneNumber is 11 and mtWebLogout is 40.
            /// </summary>
            mtUnknown = 0,
            mtSyncDataRequest,
            mtSyncData,
            mtSyncDataComplete,
            mtSyncDataBlockEnd,
            mtSyncDataBlockEndAck,
            mtVerificationServerMessage,
            mtMobileRegistration,
            mtUserStatus,
            mtUserValidation,
            mtChangeForgottenPassword,
            mtAddPhoneNumber,
            mtDeletePhoneNumber,
            mtSetAccountStatus,
            mtRemovePin,
            mtRelayToVerificationServer,
            mtIsPinAvailable,
            mtBanUser,
            mtBanCheck,
            mtStoreWanTestResults,  
            mtGetActiveSessions,
            mtBalance,
            mtGetUserInfo,
            mtClientInformation,
            mtResetHackedAccount,
            mtValidatePassword,
            mtFacebookLogin,
            mtFacebookGetUsername,
            mtWebLogin,
            mtRemoveAccount,
            mtSetSipAllowed,
            mtClearCacheForUser,
            mtChangePassword,
            mtChangeEmailaddress,
            mtSetNawCountry,
            mtTwoFactorLogon,
            mtLogon,
            mtTwoFactorWebLogin,
            mtLegacyVoipSignalingMessage,
            mtTest,
            mtWebLogout,
		    /// <summary>
		    /// These two continue the count as 41 and 42.
		    /// </summary>
		    mtSyncWebSessionInfoAdd,
		    mtSyncWebSessionInfoRemove,
            /// <summary>
            /// Pinned to 44, so the number 43 has no name. The members after it count up from 45,
            /// ending with mtForgetGDPR at 54.
            /// </summary>
            mtAutoWebLogin = 44,
            mtSetBlockUserPasswordAuthentication,
            mtSetPushToken,
            mtGetPushToken,
            mtRemovePushToken,
            mtCheckPincode,
            mtAddContact,
            mtGetAffiliateId,
            mtGetAffiliateDetails,
            mtCallMiLogin,
            mtForgetGDPR,
            
            /// <summary>
            /// Pinned to 64, so 55 through 63 have no name and mtSetGeoAllowed becomes 65.
            /// </summary>
            mtGetGeoAllowed = 64,
            mtSetGeoAllowed,

            /// <summary>
            /// Other names of members above, with the same values; kept last so they shift
            /// nothing.
            /// </summary>
            VerificationServerMessage = mtVerificationServerMessage,
            AddPhoneNr = mtAddPhoneNumber,
            DeletePhoneNr = mtDeletePhoneNumber,
        };

        /// <summary>
        /// Every member has an explicit value, so their order in the list does not matter, and the
        /// numbers have gaps (3, 6, 7 and others have no name).
        /// </summary>
        public enum EResult
        {
            /// <summary>
            /// Success is 1, not 0, so an EResult that was never set does not read as success.
            /// </summary>
            resSuccess = 1,
            resUserAlreadyExists = 2,
            resServerError = 4,
            resDatabaseInaccessible = 5,
            resInvalidUserName = 8,
            resInvalidPassword = 9,
            resInvalidProduct = 10,
            resInvalidBrand = 11,
            resServerTimeout = 14,
            resRegisterDeniedEmailAlreadyRegistered = 18,
            resRegisterDeniedCountryBlocked = 19,
            resRegisterDeniedCountryNotFound = 20,
            resRegisterDeniedIpNotMatchedToCountry = 21,
            resRegisterDeniedTooManyRegistrations = 22,
            resRegisterDeniedUserBlockedByIpAndMacAddress = 23,
            resServerTooBusy = 29,
            resRegisterDeniedTooManyRegistrationsOnUniqueId = 32,
            resRegisterDeniedUserBlockedByUniqueId = 33,
            /// <summary>
            /// The password-rule failures take the consecutive codes 40 to 44, separate from the
            /// general resInvalidPassword at 9.
            /// </summary>
            resInvalidPassword_TooShort = 40,
            resInvalidPassword_SameAsUsername = 41,
            resInvalidPassword_AllSameChars = 42,
            resInvalidPassword_OnlyIncDecrRange = 43,
            resInvalidPassword_ReservedWord = 44,
            resFailed = 45,
            /// <summary>
            /// Zero is the default of an unset EResult, so a result that was never assigned reads
            /// as resUnknown, even though this member is listed after resFailed.
            /// </summary>
            resUnknown = 0,
            resInvalidEmailAddress = 54,
            resInvalidWxxProduct = 57,
        };

        /// <summary>
        /// Implicit numbering runs from usUnknown at 0 to usOnlineSIP at 8. ClientSession.Status
        /// uses this enum, while the UserStatus IE declares its own nested EUserStatus.
        /// </summary>
        public enum EUserStatus
        {
            usUnknown = 0,
            usUnspecified,
            usOffline,
            usOnline,
            usAway,
            usNotAvailable,
            usBusy,
            usAppearOffline,
            usOnlineSIP,
        };

        /// <summary>
        /// Disabled is 0, so an unset EAccountStatus reads as asDisabled.
        /// </summary>
        public enum EAccountStatus
        {
            asDisabled = 0,
            asEnabled = 1,
        };

        /// <summary>
        /// Values run from 0 to 5. The System.ComponentModel Description attributes attach display
        /// text to each member, which can be read back through reflection.
        /// </summary>
        public enum EPhoneNrType
        {
            [System.ComponentModel.Description("Unspecified")]
            pntUnspecified = 0,
            [System.ComponentModel.Description("Home")]
            pntHome,
            [System.ComponentModel.Description("Office")]
            pntOffice,
            [System.ComponentModel.Description("Mobile")]
            pntMobile,
            [System.ComponentModel.Description("Voip")]
            pntVoip,
            [System.ComponentModel.Description("Fax")]
            pntFax,
        };

        /// <summary>
        /// Here vtNarrator is 3. The enum nested in the VerifyType IE has no vtPhoneVerify and
        /// gives vtNarrator the value 2, so converting by number between the two enums mixes up
        /// these members.
        /// </summary>
        public enum EVerifyType
        {
            vtUnknown = 0,
            vtSms,
            vtPhoneVerify,
            vtNarrator
        };

        /// <summary>
        /// Backed by int, with every value explicit. Members can therefore appear out of numeric
        /// order (cAlandIslands 248 sits between 4 and 8) without changing any number. The negative
        /// members sit below cUnknown and name no country.
        /// </summary>
        public enum ECountry : int
        {
            cDefaultBCountry = -1000,
            cARMAClikecarrier = -14,
            cVpn = -13,
            cSmsSpammers = -12,
            cFraud = -10,
            cFuckers = -6,
            /// <summary>
            /// Zero is the default, so an unset ECountry field reads as cUnknown.
            /// </summary>
            cUnknown = 0,
            cAfghanistan = 4,
            cAlandIslands = 248,
            cAlbania = 8,
            cAlgeria = 12,
            cAmericanSamoa = 16,
            cAndorra = 20,
            cAngola = 24,
            cAnguilla = 660,
            cAntarctica = 10,
            cAntiguaAndBarbuda = 28,
            cArgentina = 32,
            cArmenia = 51,
            cAruba = 533,
            cAustralia = 36,
            cAustria = 40,
            cAzerbaijan = 31,
            cBahamas = 44,
            cBahrain = 48,
            cBangladesh = 50,
            cBarbados = 52,
            cBelarus = 112,
            cBelgium = 56,
            cBelize = 84,
            cBenin = 204,
            cBermuda = 60,
            cBhutan = 64,
            cBolivia = 68,
            cBosniaAndHerzegovina = 70,
            cBotswana = 72,
            cBouvetIsland = 74,
            cBrazil = 76,
            cBritishIndianOceanTerritory = 86,
            cVirginIslands_British_ = 92,
            cBruneiDarussalam = 96,
            cBulgaria = 100,
            cBurkinaFaso = 854,
            cBurundi = 108,
            cCambodia = 116,
            cCameroon = 120,
            cCanada = 124,
            cCapeVerde = 132,
            cCaymanIslands = 136,
            cCentralAfricanRepublic = 140,
            cChad = 148,
            cChile = 152,
            cChina = 156,
            cChristmasIsland = 162,
            cCocos_Keeling_Islands = 166,
            cColombia = 170,
            cComoros = 174,
            cCongo = 178,
            cCookIslands = 184,
            cCostaRica = 188,
            cCoteDIvoire = 384,
            cCroatia = 191,
            cCuba = 192,
            cCyprus = 196,
            cCzechRepublic = 203,
            cDemocraticRepublicOfCongo = 180,
            cDenmark = 208,
            cDjibouti = 262,
            cDominica = 212,
            cDominicanRepublic = 214,
            cEcuador = 218,
            cEgypt = 818,
            cElSalvador = 222,
            cEquatorialGuinea = 226,
            cEritrea = 232,
            cEstonia = 233,
            cEthiopia = 231,
            cFalklandIslands_Malvinas_ = 238,
            cFaroeIslands = 234,
            cFiji = 242,
            cFinland = 246,
            cFrance = 250,
            cFrenchGuiana = 254,
            cFrenchPolynesia = 258,
            cFrenchSouthernTerritories = 260,
            cGabon = 266,
            cGambia = 270,
            cGeorgia = 268,
            cGermany = 276,
            cGhana = 288,
            cGibraltar = 292,
            cGreece = 300,
            cGreenland = 304,
            cGrenada = 308,
            cGuadeloupe = 312,
            cGuam = 316,
            cGuatemala = 320,
            cGuernsey = 831,
            cGuinea = 324,
            cGuineaBissau = 624,
            cGuyana = 328,
            cHaiti = 332,
            cHeardIslandAndMcdonaldIslands = 334,
            cVaticanCityState_HolySee_ = 336,
            cHonduras = 340,
            cHongKong = 344,
            cHungary = 348,
            cIceland = 352,
            cIndia = 356,
            cIndonesia = 360,
            cIran = 364,
            cIraq = 368,
            cIreland = 372,
            cIsleOfMan = 833,
            cIsrael = 376,
            cItaly = 380,
            cJamaica = 388,
            cJapan = 392,
            cJersey = 832,
            cJordan = 400,
            cKazakhstan = 398,
            cKenya = 404,
            cKiribati = 296,
            cKuwait = 414,
            cKyrgyzstan = 417,
            cLaos = 418,
            cLatvia = 428,
            cLebanon = 422,
            cLesotho = 426,
            cLiberia = 430,
            cLibyanArabJamahiriya = 434,
            cLiechtenstein = 438,
            cLithuania = 440,
            cLuxembourg = 442,
            cMacao = 446,
            cMacedonia = 807,
            cMadagascar = 450,
            cMalawi = 454,
            cMalaysia = 458,
            cMaldives = 462,
            cMali = 466,
            cMalta = 470,
            cMarshallIslands = 584,
            cMartinique = 474,
            cMauritania = 478,
            cMauritius = 480,
            cMayotte = 175,
            cMexico = 484,
            cMicronesia = 583,
            cMoldavia = 498,
            cMonaco = 492,
            cMongolia = 496,
            cMontenegro = 499,
            cMontserrat = 500,
            cMorocco = 504,
            cMozambique = 508,
            cMyanmar = 104,
            cNamibia = 516,
            cNauru = 520,
            cNepal = 524,
            cNetherlands = 528,
            cNetherlandsAntilles = 530,
            cNewCaledonia = 540,
            cNewZealand = 554,
            cNicaragua = 558,
            cNiger = 562,
            cNigeria = 566,
            cNiue = 570,
            cNorfolkIsland = 574,
            cNorthKorea = 408,
            cNorthernMarianaIslands = 580,
            cNorway = 578,
            cOman = 512,
            cPakistan = 586,
            cPalau = 585,
            cPalestina = 275,
            cPanama = 591,
            cPapuaNewGuinea = 598,
            cParaguay = 600,
            cPeru = 604,
            cPhilippines = 608,
            cPitcairn = 612,
            cPoland = 616,
            cPortugal = 620,
            cPuertoRico = 630,
            cQatar = 634,
            cReunion = 638,
            cRomania = 642,
            cRussianFederation = 643,
            cRwanda = 646,
            cSaintBarthelemy = 652,
            cSaintHelena = 654,
            cSaintKittsAndNevis = 659,
            cSaintLucia = 662,
            cSaintMartin_FrenchPart = 663,
            cSaintPierreAndMiquelon = 666,
            cSaintVincentAndTheGrenadines = 670,
            cSamoa = 882,
            cSanMarino = 674,
            cSaoTomeAndPrincipe = 678,
            cSaudiArabia = 682,
            cSenegal = 686,
            cSerbia = 688,
            cSeychelles = 690,
            cSierraLeone = 694,
            cSingapore = 702,
            cSlovakia = 703,
            cSlovenia = 705,
            cSolomonIslands = 90,
            cSomalia = 706,
            cSouthAfrica = 710,
            cSouthGeorgiaAndTheSouthSandwichIslands = 239,
            cSouthKorea = 410,
            cSpain = 724,
            cSriLanka = 144,
            cSudan = 736,
            cSuriname = 740,
            cSvalbardAndJanMayen = 744,
            cSwaziland = 748,
            cSweden = 752,
            cSwitzerland = 756,
            cSyrianArabRepublic = 760,
            cTaiwan = 158,
            cTajikistan = 762,
            cTanzania = 834,
            cThailand = 764,
            cTimorLeste = 626,
            cTogo = 768,
            cTokelau = 772,
            cTonga = 776,
            cTrinidadAndTobago = 780,
            cTunisia = 788,
            cTurkey = 792,
            cTurkmenistan = 795,
            cTurksAndCaicosIslands = 796,
            cTuvalu = 798,
            cUganda = 800,
            cUkraine = 804,
            cUnitedArabEmirates = 784,
            cUnitedKingdom = 826,
            cUnitedStates = 840,
            cUnitedStatesMinorOutlyingIslands = 581,
            cUruguay = 858,
            cVirginIslands_US_ = 850,
            cUzbekistan = 860,
            cVanuatu = 548,
            cVenezuela = 862,
            cVietnam = 704,
            cWallisAndFutuna = 876,
            cWesternSahara = 732,
            cYemen = 887,
            cZambia = 894,
            cZimbabwe = 716,
        };

        /// <summary>
        /// Values 0 to 3 by implicit numbering; ForwardInfo.eCondition holds one of them.
        /// </summary>
        public enum EForwardCondition
        {
            fcNever = 0,
            fcAlways,
            fcWhenOffline,
            fcWhenOfflineOrAway
        };

        /// <summary>
        /// Values 0 to 2; the Description attributes attach display text, as in EPhoneNrType.
        /// </summary>
        public enum EGender
        {
            [System.ComponentModel.Description("Unspecified")]
            gUnspecified = 0,
            [System.ComponentModel.Description("Male")]
            gMale,
            [System.ComponentModel.Description("Female")]
            gFemale
        };

        /// <summary>
        /// All members are implicit, so the values run from pUnspecified at 0 to pResellerModule at
        /// 35. Only adding new members at the end keeps the existing numbers unchanged.
        /// </summary>
        public enum EProcess : int
        {
            pUnspecified = 0,
            pClient,
            pConnectionServer,
            pUserServer,
            pQueryServer,
            pRuleServer,
            pSIPClient,
            pWebCallDirectTool,
            pSIPRegistration,
            pH323Client,
            pBulkSmsServer,
            pVICWebClient,
            pDisplauncher,
            pUserServerPortal,
            pVerificationServer,
            pServiceProcessor,
            pNgClientUnspecified,
            pVtpWindowsClient,
            pVtpiPhoneClient,
            pTcpiPhoneClient,
            pVtpAndroidClient,
            pTcpAndroidClient,
            pVtpSymbianClient,
            pTcpSymbianClient,
            pMobileRegistrationServer,
            pVtpBlackBerryClient,
            pTcpBlackBerryClient,
            pVtpWindowsPhone7Client,
			pTcpWindowsPhone7Client,
            pMobileClient,
            pNGService,
            pWindowsPhone8Client,
            pWindowsRTClient,
            pVtpWindowsPhone8Client,
            pVtpWindowsRTClient,
            pResellerModule,
        };

        /// <summary>
        /// No initializers, so cmUnknown is 0 and cmTunnel is 7. Both the ConnectionMethod IE and
        /// ClientSession.ConnectionMethod use this enum.
        /// </summary>
        public enum EConnectionMethod
        {
            cmUnknown,
            cmUdp,
            cmTcp,
            cmSip,
            cmH323,
            cmVtp,
            cmSsl,
            cmTunnel
        };

        /// <summary>
        /// gaAllowed is listed first but is 1, so an unset EGeoAllowed reads as gaDisallowed (0).
        /// </summary>
        public enum EGeoAllowed
        {
            gaAllowed = 1,
            gaDisallowed = 0,
        };

        /// <summary>
        /// As with EGeoAllowed, the default value 0 is saDisallowed.
        /// </summary>
        public enum ESipAllowed
        {
            saAllowed = 1,
            saDisallowed = 0
        };

        /// <summary>
        /// Numbering starts at 1 and no member is 0, so a default EAddPhoneNumberResult has no
        /// name. None of the members stands for success.
        /// </summary>
        public enum EAddPhoneNumberResult
        {
            eSystemError = 1,
            eInvalidPhoneNumber = 2,
            ePhoneNumberAlreadyExists = 3,
            eMaxPhonenumbersInUse = 4
        };
        #endregion
        
        #region construction

        /// <summary>
        /// A static initializer runs once before the type is first used, so every read of Instance
        /// returns this one object.
        /// </summary>
        static UserServerMessage _instance = new UserServerMessage();

        /// <summary>
        /// All callers share the object returned here, so a value set in one of its ie fields is
        /// seen by every other user of Instance.
        /// </summary>
        public static UserServerMessage Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Copies through the encoded form: the copy holds whatever Decode rebuilds from this
        /// message's buffer, so anything Encode leaves out does not reach the clone.
        /// </summary>
        public UserServerMessage Clone()
        {
            // Encoding first makes the buffer passed to Decode reflect this message's current
            // field values; it also updates this message's own encoded buffer.
            Encode();

            // The clone gets its own field objects from its initializers, so later changes to this
            // message's fields do not touch the values Decode puts into the clone.
            UserServerMessage msgClone = new UserServerMessage();
            msgClone.Decode( this.EncodedBuffer, this.EncodedBufferSize );
            return msgClone;
        }

        #endregion

        #region IE's

        /// <summary>
        /// The eMessageType field has no initializer here, unlike the fields of the other IEs.
        /// </summary>
        public class MessageType : CIE
        {
            [CynotorFieldInfo("Type")]
            public CEnumField<EMessageType> eMessageType;
        }

        public MessageType ieMessageType = new MessageType();

        public class WxxProductNumber : CIE
        {
            public CIntField iWxxProductNumber = new CIntField();
        }

        public WxxProductNumber ieWxxProductNumber = new WxxProductNumber();

        public class UserName : CIE
        {
            [CynotorFieldInfo("Name")]
            public CStringField sUserName = new CStringField();
        }

        /// <summary>
        /// The attribute is applied at two levels: "Username" on this message-level field and
        /// "Name" on the string inside it.
        /// </summary>
        [CynotorFieldInfo( "Username" )]
        public UserName ieUserName = new UserName();

        public class Password : CIE
        {
            public CStringField sPassword = new CStringField();
        }

        public Password iePassword = new Password();

        /// <summary>
        /// Same shape as Password; the message field for it, ieOldPassword, is declared further
        /// down next to ieSipAllowed.
        /// </summary>
        public class OldPassword : CIE
        {
            public CStringField sPassword = new CStringField();
        }


        public class EmailAddress : CIE
        {
            public CStringField sEmailAddress = new CStringField();
        }

        public EmailAddress ieEmailAddress = new EmailAddress();

        public class Brand : CIE
        {
            public CIntField iBrand = new CIntField();
        }

        public Brand ieBrand = new Brand();

        public class Product : CIE
        {
            public CIntField iProduct = new CIntField();
        }

        public Product ieProduct = new Product();

        public class IpAddress : CIE
        {
            public CStringField sIpAddress = new CStringField();
        }

        public IpAddress ieIpAddress = new IpAddress();

        /// <summary>
        /// Groups a numeric code, a text description and a success flag. iResult is a CIntField, so
        /// EResult values are stored here as int.
        /// </summary>
        public class Result : CIE
        {
            [CynotorFieldInfo("Code")]
            public CIntField iResult = new CIntField();

            [CynotorFieldInfo("Description")]
            public CStringField sDescription = new CStringField();

            [CynotorFieldInfo("Success")]
            public CBoolField bSuccess = new CBoolField();
        }

        public Result ieResult = new Result();

        /// <summary>
        /// Holds the country as a plain int, in contrast to ieCountry, which holds it as an
        /// ECountry enum.
        /// </summary>
        public class IsoCountryCode : CIE
        {
            public CIntField m_iIsoCountryCode = new CIntField();
        }

        public IsoCountryCode ieIsoCountryCode = new IsoCountryCode();

        /// <summary>
        /// EPlatform comes from Cynotor.Enums; it is not declared in this class.
        /// </summary>
        public class Platform : CIE
        {
            public CEnumField<Cynotor.Enums.EPlatform> ePlatform = new CEnumField<Cynotor.Enums.EPlatform>();
        }

        public Platform iePlatform = new Platform();

        public class ConnectionMethod : CIE
        {
            public CEnumField<EConnectionMethod> eConnectionMethod = new CEnumField<EConnectionMethod>();
        }

        public ConnectionMethod ieConnectionMethod = new ConnectionMethod();
       
        /// <summary>
        /// The version parts here are unsigned CUIntFields, while the nested Version IE uses signed
        /// CIntFields.
        /// </summary>
        public class ProcessVersion : CIE
        {
            public CEnumField<EProcess> Process = new CEnumField<EProcess>();
            public CUIntField MajorVersion = new CUIntField();
            public CUIntField MinorVersion = new CUIntField();
            public CUIntField BuildNumber = new CUIntField();
        }

        public ProcessVersion ieProcessVersion = new ProcessVersion();

        /// <summary>
        /// Inside this class the name Version means this IE, not System.Version. No message-level
        /// field uses it; it is embedded as ClientSession.ClientVersion.
        /// </summary>
        public class Version : CIE
        {
            public CIntField Major = new CIntField();
            public CIntField  Minor = new CIntField();
            public CIntField Build = new CIntField();
            public CIntField Revision = new CIntField();
        }


        /// <summary>
        /// One entry of ieClientSessions. It nests a Version IE inside an IE, and Status uses the
        /// outer EUserStatus.
        /// </summary>
        public class ClientSession : CIE
        {
            public CEnumField<EUserStatus> Status = new CEnumField<EUserStatus>();
            public CEnumField<Cynotor.Enums.EPlatform> Platform = new CEnumField<Cynotor.Enums.EPlatform>();
            public CUIntField ConnectionServerInstance = new CUIntField();
            public CUIntField ConnectionServerSessionId = new CUIntField();
            public CStringField CallerId = new CStringField(); //still needed with 'everyone can connect' (answering legacy voip signaling)
            public CEnumField<EConnectionMethod> ConnectionMethod = new CEnumField<EConnectionMethod>();
            public Version ClientVersion = new Version();
        }

        /// <summary>
        /// Stores the guid as a string field, not as a System.Guid, and the creation time in UTC.
        /// </summary>
        public class WebSession : CIE
        {
            public CStringField Guid = new CStringField();
            public CDateTimeField UtcCreation = new CDateTimeField();
        }

        /// <summary>
        /// Carries raw bytes as a single binary field.
        /// </summary>
        public class Payload : CIE
        {
            public CBinaryField Data = new CBinaryField();
        }

        /// <summary>
        /// Combines two int fields with a 64-bit id and a string, reported together as one element.
        /// </summary>
        public class RuleProcessorResult : CIE
        {
            public CIntField Result = new CIntField();
            public CIntField RuleId = new CIntField();
            public CInt64Field ClientInfoId = new CInt64Field();
            public CStringField ClientInfoString = new CStringField();
        }

        public RuleProcessorResult ieRuleProcessorResult = new RuleProcessorResult(); 

        /// <summary>
        /// These two arrays hold any number of ClientSession and WebSession elements, whereas the
        /// single-valued ie fields hold one each.
        /// </summary>
        public CIEArray<ClientSession> ieClientSessions = new CIEArray<ClientSession>();

        public CIEArray<WebSession> ieWebSessions = new CIEArray<WebSession>();

        public Payload iePayload = new Payload();

        public class PhoneNumber : CIE
        {
            public CStringField Number = new CStringField();
        }

        public PhoneNumber iePhoneNumber = new PhoneNumber();

        public class PhoneNumberType : CIE
        {
            public CEnumField<EPhoneNrType> Type = new CEnumField<EPhoneNrType>();
        }

        public PhoneNumberType iePhoneNumberType = new PhoneNumberType();

        /// <summary>
        /// The nested EVerifyType hides the outer one within this class, so m_eType uses values 0
        /// to 2 and has no vtPhoneVerify.
        /// </summary>
        public class VerifyType : CIE
        {
            public enum EVerifyType
            {
                vtUnknown,
                vtSms,
                vtNarrator
            }
            public CEnumField<EVerifyType> m_eType = new CEnumField<EVerifyType>();
        }
        public VerifyType ieVerifyType = new VerifyType();

        public class Country : CIE
        {
            public CEnumField<ECountry> value = new CEnumField<ECountry>();
        }

        public Country ieCountry = new Country();

        public class AccountStatus : CIE
        {
            public CEnumField<EAccountStatus> eStatus = new CEnumField<EAccountStatus>();
        }

        public AccountStatus ieAccountStatus = new AccountStatus();

        /// <summary>
        /// Splits a person's name into three separate string fields.
        /// </summary>
        public class UsernameDetails : CIE
        {
            public CStringField sFirstName = new CStringField();
            public CStringField sMiddleName = new CStringField();
            public CStringField sLastName = new CStringField();
        }

        public UsernameDetails ieUsernameDetails = new UsernameDetails();

        /// <summary>
        /// eCountry uses the ECountry enum, the same one the Country IE uses.
        /// </summary>
        public class AddressDetails : CIE
        {
            public CStringField sAddress = new CStringField();
            public CStringField sZipCode = new CStringField();
            public CStringField sCity = new CStringField();
            public CStringField sState = new CStringField();
            public CEnumField<ECountry> eCountry = new CEnumField<ECountry>();
            public CStringField sAreaCode = new CStringField();
        }

        public AddressDetails ieAddressDetails = new AddressDetails();

        public class PersonalInfo : CIE
        {
            public CStringField sDisplayName = new CStringField();
            public CDateField dBirthDate = new CDateField();
            public CEnumField<EGender> eGender = new CEnumField<EGender>();
            public CIntField iLanguage = new CIntField();
            public CStringField sHomepage = new CStringField();
            public CStringField sCompany = new CStringField();
        }

        public PersonalInfo iePersonalInfo = new PersonalInfo();

        /// <summary>
        /// ePhoneNrType uses EPhoneNrType. eVerifyType resolves to the outer EVerifyType
        /// (vtNarrator is 3), not the one nested in VerifyType.
        /// </summary>
        public class PhoneNrInfo : CIE
        {
            public CEnumField<EPhoneNrType> ePhoneNrType = new CEnumField<EPhoneNrType>();
            public CStringField sPhoneNr = new CStringField();
            public CBoolField bVerified = new CBoolField();
            public CEnumField<EVerifyType> eVerifyType = new CEnumField<EVerifyType>();
        }

        /// <summary>
        /// An array, so a message can carry several phone entries, each with its own type and
        /// verified flag.
        /// </summary>
        public CIEArray<PhoneNrInfo> iePhoneNrInfo = new CIEArray<PhoneNrInfo>();

        public class Creation : CIE
        {
            public CDateTimeField dtTime = new CDateTimeField();
        }

        public Creation ieCreation = new Creation();

        public class ForwardInfo : CIE
        {
            public CEnumField<EForwardCondition> eCondition = new CEnumField<EForwardCondition>();
            public CBoolField bEnabled = new CBoolField();
            public CStringField sAlternative = new CStringField();
            public CBoolField bActive = new CBoolField();
        }

        public ForwardInfo ieForwardInfo = new ForwardInfo();

        public class WxxCustomerNumber : CIE
        {
            public CIntField iWxxCustomerNumber = new CIntField();
        }

        public WxxCustomerNumber ieWxxCustomerNumber = new WxxCustomerNumber();

        /// <summary>
        /// The nested EUserStatus hides the outer enum within this IE and has only two values:
        /// mtSignedOut 0 and mtSignedIn 1.
        /// </summary>
        public class UserStatus : CIE
        {
            public enum EUserStatus
            {
                mtSignedOut,
                mtSignedIn
            };

            public CEnumField<EUserStatus> eStatus = new CEnumField<EUserStatus>();
        }

        public UserStatus ieUserStatus = new UserStatus();

        public class SipAllowed : CIE
        {
            public CEnumField<ESipAllowed> eAllowed = new CEnumField<ESipAllowed>();
        }

        public SipAllowed ieSipAllowed = new SipAllowed();

        /// <summary>
        /// The message field for the OldPassword IE declared earlier.
        /// </summary>
        public OldPassword ieOldPassword = new OldPassword();

        /// <summary>
        /// Has no fields, so this element holds no value of its own.
        /// </summary>
        public class GetPassword : CIE
        {
        }

        public GetPassword ieGetPassword = new GetPassword();

        public class SendRevocationLink : CIE
        {
            public CBoolField Send = new CBoolField();
        }

        public SendRevocationLink ieSendRevocationLink = new SendRevocationLink();

        public class IEBlockUserPasswordAuthentication : CIE
        {
            public CBoolField m_bBlockUserPasswordAuthentication = new CBoolField();
        }

        public IEBlockUserPasswordAuthentication ieBlockUserPasswordAuthentication = new IEBlockUserPasswordAuthentication();

        public class VoipInPhoneNumber : CIE
        {
            public CStringField PhoneNumber = new CStringField();
        }

        public VoipInPhoneNumber ieVoipInPhoneNr = new VoipInPhoneNumber();  //still needed with 'everyone can connect'


        public class CallerId : CIE
        {
            public CStringField Number = new CStringField();
        }

        public CallerId ieCallerId = new CallerId(); // still needed with 'everyone can connect'

        /// <summary>
        /// Inside this class the name Guid means this IE, so the framework type must be written as
        /// System.Guid here.
        /// </summary>
        public class Guid : CIE
        {
            public CStringField guid = new CStringField();
        }

        public Guid ieGuid = new Guid();

        /// <summary>
        /// Its name hides the outer Messages.ErrorServerMessage, so the field type needs the
        /// global:: qualifier to refer to that other message class and embed it whole.
        /// </summary>
        public class ErrorServerMessage : CIE
        {
            public CMessageField<global::Messages.ErrorServerMessage> Message = new CMessageField<global::Messages.ErrorServerMessage>();
        }

        public ErrorServerMessage m_ieErrorServerMessage = new ErrorServerMessage();  //still needed with 'everyone can connect'

        /// <summary>
        /// Like GetPassword, it has no fields.
        /// </summary>
        public class NoEmail : CIE
        {
        }

        public NoEmail ieNoEmail = new NoEmail();

        /// <summary>
        /// Also has no fields.
        /// </summary>
        public class IgnorePincode : CIE
        {
        }

        public IgnorePincode ieIgnorePincode = new IgnorePincode();

        public class PushToken : CIE
        {
            public CStringField ProductID = new CStringField();
            public CStringField Token = new CStringField();
        }

        // Used to register for push notification.
        public PushToken iePushToken = new PushToken();

        /// <summary>
        /// Extends PushToken with a token type and a nested AdditionalInfo IE that holds the
        /// platform, version parts, caller id and last update time.
        /// </summary>
        public class PushTokenV2 : CIE
        {
            /// <summary>
            /// Backed by int: Any is 0, Generic is 1 and VOIP is 2.
            /// </summary>
            public enum EPushTokenType : int
            {
                Any = 0,
                Generic,
                VOIP
            };

            public class AdditionalInfo : CIE
            {
                public CDateTimeField m_tLastUpdateUtc = new CDateTimeField();
                public CEnumField<Cynotor.Enums.EPlatform> m_ePlatform = new CEnumField<Cynotor.Enums.EPlatform>();
                public CUIntField m_uiVersionMajor = new CUIntField();
                public CUIntField m_uiVersionMinor = new CUIntField();
                public CUIntField m_uiVersionBuild = new CUIntField();
                public CStringField m_sCallerId = new CStringField();
            }

            public CStringField PushToken = new CStringField();
            public CStringField ProductId = new CStringField();
            public CEnumField<EPushTokenType> Type = new CEnumField<EPushTokenType>();
            public AdditionalInfo Info = new AdditionalInfo();
        }

        /// <summary>
        /// Holds any number of PushTokenV2 entries, whereas iePushToken holds a single PushToken.
        /// </summary>
        public CIEArray<PushTokenV2> iePushTokens = new CIEArray<PushTokenV2>();

        public class BanExpiration : CIE
        {
            public CDateTimeField Timestamp = new CDateTimeField();
        }

        public BanExpiration ieBanExpiration = new BanExpiration();

        public class Pincode : CIE
        {
            public CStringField sPincode = new CStringField();
        }

        public Pincode iePincode = new Pincode();

        public class Initials : CIE
        {
            public CStringField sInitials = new CStringField();
        }

        public Initials ieInitials = new Initials();

        public class Remark : CIE
        {
            public CStringField sRemark = new CStringField();
        }

        public Remark ieRemark = new Remark();

        /// <summary>
        /// Reasons are numbered from Unkown at 0 to GDPR at 4, so an unset reason reads as Unkown.
        /// </summary>
        public class AccountDisableReason : CIE
        {
            public enum EReason : int
            {
                Unkown = 0,
                Customer,
                Adac,
                Hacked,
                GDPR
            };

            public CEnumField<EReason> Reason = new CEnumField<EReason>();
        }

        public AccountDisableReason ieAccountDisableReason = new AccountDisableReason();

        /// <summary>
        /// m_eAllowed uses EGeoAllowed, whose default value 0 means disallowed.
        /// </summary>
        public class GeoAllowed : CIE
        {
            public CEnumField<EGeoAllowed> m_eAllowed = new CEnumField<EGeoAllowed>();
        }

        public GeoAllowed ieGeoAllowed = new GeoAllowed();

        #endregion
    }
}
