/*
 * Describes the start-up exchange with the client settings server: device, user, product number
 * and application version details go one way, and a success flag with a list of typed settings
 * comes back. Each element is a nested CIE class, one object of each is created on the message,
 * and Instance returns the single shared object built when the type is first used.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// The client tells the client settings server about itself at start; the answer holds the
    /// settings for this client as key and value pairs.
    /// </summary>
    public class ClientSettingsServerMessage : CMessage
    {
        #region construction

        static ClientSettingsServerMessage _instance = new ClientSettingsServerMessage();

        public static ClientSettingsServerMessage Instance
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
                /// The only member, so its value is 0.
                /// </summary>
                CLIENT_START_INFORMATION,
            };

            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class DeviceInfo : CIE
        {
            public CEnumField<Cynotor.Enums.EPlatform> ePlatform = new CEnumField<Cynotor.Enums.EPlatform>();
            public CStringField sPlatformVersion = new CStringField();
            public CStringField sManufacturer = new CStringField();
            public CStringField sModel = new CStringField();
            public CStringField sProximitySensorName = new CStringField();
        }

        public DeviceInfo ieDeviceInfo = new DeviceInfo();

        public class UserInformation : CIE
        {
            public CStringField sUsername = new CStringField();
            public CIpAddressField cPublicIp = new CIpAddressField();
        }

        public UserInformation ieUserInformation = new UserInformation();

        public class WxxProductNr : CIE
        {
            public CUIntField uiWxxProductNr = new CUIntField();
        }

        public WxxProductNr ieWxxProductNr = new WxxProductNr();

        public class ApplicationInformation : CIE
        {
            public enum EApplicationType
            {
                VCCB,
            };

            public CEnumField<EApplicationType> eApplicationType = new CEnumField<EApplicationType>();
            /// <summary>
            /// The version is split into three unsigned parts; version 2.5.130 would be uiMajor 2,
            /// uiMinor 5 and uiBuild 130.
            /// </summary>
            public CUIntField uiMajor = new CUIntField();
            public CUIntField uiMinor = new CUIntField();
            public CUIntField uiBuild = new CUIntField();
        }

        public ApplicationInformation ieApplicationInformation = new ApplicationInformation();

        public class Result : CIE
        {
            public CBoolField bSuccess = new CBoolField();
        }

        public Result ieResult = new Result();

        /// <summary>
        /// One setting; sValue holds its text form, to be read as eType says.
        /// </summary>
        public class Setting : CIE
        {
            /// <summary>
            /// STRING is 0, INTEGER 1 and BOOL 2. An INTEGER setting still arrives as text, so a
            /// value such as "30" has to be parsed by whoever reads it.
            /// </summary>
            public enum EValueType
            {
                STRING,
                INTEGER,
                BOOL,
            };

            public CEnumField<EValueType> eType = new CEnumField<EValueType>();
            public CStringField sKey = new CStringField();
            public CStringField sValue = new CStringField();
        }

        /// <summary>
        /// A CIEArray, so a reply can carry any number of settings; if two share one sKey, nothing
        /// here picks one of them.
        /// </summary>
        public CIEArray<Setting> ieaSettings = new CIEArray<Setting>();

        #endregion
    }
}
