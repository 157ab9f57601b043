/*
 * Describes the geo number lookup: a GEO_REQUEST carries the calling and target numbers with
 * country codes, and a GEO_RESPONSE carries the number to dial or an error code. Each element is a
 * nested CIE class, one object of each is created on the message, and Instance returns the one
 * shared object built when the type is first used.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Asks for a local (geo) number through which a destination can be called, or the reason
    /// why there is none.
    /// </summary>
    public class GsmProxyMessage : CMessage
    {
        #region construction

        static GsmProxyMessage _instance = new GsmProxyMessage();

        public static GsmProxyMessage Instance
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
                /// GEO_REQUEST is 0 and GEO_RESPONSE 1.
                /// </summary>
                GEO_REQUEST,
                GEO_RESPONSE,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class GeoRequestInfo : CIE
        {
            public CStringField m_sOriginationNumber = new CStringField();
            public CStringField m_sTargetDestinationNumber = new CStringField();
            /// <summary>
            /// Two country codes are held, this one and an ISO one in its own element, both as
            /// plain int, so nothing here checks their range.
            /// </summary>
            public CIntField m_iImsiCountryCode = new CIntField();
        }

        public GeoRequestInfo ieGeoRequestInfo = new GeoRequestInfo();

        public class GeoRequestIsoCountryInfo : CIE
        {
            public CIntField m_iIsoCountryCode = new CIntField();
        }

        public GeoRequestIsoCountryInfo ieGeoRequestIsoCountryInfo = new GeoRequestIsoCountryInfo();

        public class GeoResponseInfo : CIE
        {
            public CStringField m_sGeoNumberToUse = new CStringField();
        }

        public GeoResponseInfo ieGeoResponseInfo = new GeoResponseInfo();

        public class ResponseError : CIE
        {
            /// <summary>
            /// 22 members valued 0 to 21 in the order written; LOGIN_FAIL, for one, is 14. New
            /// codes belong at the end, since inserting one shifts every later value.
            /// </summary>
            public enum EResponseError
            {
                NO_GSM_FREE_CHANNEL,
                IMSI_ATTACH_ERROR,
                NO_SERVICE,
                IMSI_DETACH,
                SERVICE_FAILURE,
                DATA_CALL_PB,
                DATA_CALL_NO_HSD,
                NO_SUFFICIENT_BALANCE,
                NO_FREECALL_MINUTE_AVAIALABLE,
                CALLER_ID_RESTRICTED,
                INVALID_TARGET_NUMBER_FORMAT,
                CONDITION_RED,
                MAX_NUMBER_FREECALLS_REACHED,
                COUNTRY_CODE_NOT_SUPPORTED,
                LOGIN_FAIL,
                MAX_TARIFF_MINUTE_REACHED,
                QUERY_TIMEOUT,
                SERVER_NO_RESPONSE,
                NO_GNUMBER_FOR_DEST_AREA,
                TIMEOUT,
                INVALID_GNUMBER_FORMAT,
                PBX_OR_OFFICE_SERVICE_IS_NOT_ALLOWED_FOR_THIS_LABLE,
            };

            public CEnumField<EResponseError> m_eResponseError = new CEnumField<EResponseError>();
        }

        public ResponseError ieResponseError = new ResponseError();

        #endregion
    }
}
