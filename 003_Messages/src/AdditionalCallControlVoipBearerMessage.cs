using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// The media side of a call: the codecs offered or chosen, the RTP and RTCP end points, the
    /// SSRC and the SRTP keys.
    /// </summary>
    public class AdditionalCallControlVoipBearerMessage : CMessage
    {
        #region construction

        static AdditionalCallControlVoipBearerMessage _instance = new AdditionalCallControlVoipBearerMessage();

        public static AdditionalCallControlVoipBearerMessage Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region IE's

        public class PayLoadInfo : CIE
        {
            public CEnumField<Cynotor.Ng.Codecs.ECodec> m_eCodec = new CEnumField<Cynotor.Ng.Codecs.ECodec>();
            public CByteField m_btPayloadType = new CByteField();
            public CUIntField m_uiFrameSize = new CUIntField();
            public CUIntField m_uiSampleRate = new CUIntField();
            public CIntField m_iDataRate = new CIntField();
        }

        public CIEArray<PayLoadInfo> iePayLoadInfo = new CIEArray<PayLoadInfo>();

        public class RtpSsrc : CIE
        {
            public CUIntField m_uiSsrc = new CUIntField();
        }

        public RtpSsrc ieRtpSsrc = new RtpSsrc();

        /// <summary>
        /// RTCP end point i goes with media end point i; m_ieEndPoint goes with the single media
        /// address.
        /// </summary>
        public class Rtcp : CIE
        {
            public class RtcpEndPoint : CIE
            {
                public CIpAddressField m_cIpAddress = new CIpAddressField();
                public CUIntField m_uiPort = new CUIntField();
            }

            public class EndPoint : CIE
            {
                public CIpAddressField m_cIpAddress = new CIpAddressField();
                public CUIntField m_uiPort = new CUIntField();
            }

            public CBoolField m_bEnabled = new CBoolField();
            public CIEArray<RtcpEndPoint> m_acRtcpEndPoints = new CIEArray<RtcpEndPoint>();
            public EndPoint m_ieEndPoint = new EndPoint();
        }

        public Rtcp ieRtcp = new Rtcp();

        public class MediaAddress : CIE
        {
            public class MediaEndPoint : CIE
            {
                public CIpAddressField m_cIPAddress = new CIpAddressField();
                public CUIntField m_uiPort = new CUIntField();
            }

            public CIpAddressField m_cIPAddress = new CIpAddressField();
            public CUIntField m_uiPort = new CUIntField();
            public CIEArray<MediaEndPoint> m_acMediaEndPoints = new CIEArray<MediaEndPoint>();
        }

        public MediaAddress ieMediaAddress = new MediaAddress();

        /// <summary>
        /// SRTP settings. The client names the members one way (Null, HMAC_SHA1, AESCM) and the
        /// audio extension another (NONE, HMAC_SHA1_80, NULL, AES_CM); both names of a member
        /// have one value, which is also the audio library's value.
        /// </summary>
        public class EncryptionV2 : CIE
        {
            public enum EAuthentication
            {
                NONE = 0,
                Null = NONE,
                HMAC_SHA1_80 = 1,
                HMAC_SHA1 = HMAC_SHA1_80,
                HMAC_SHA1_32 = 2,
            };

            public enum ECipher
            {
                NULL = 0,
                Null = NULL,
                AES_CM = 1,
                AESCM = AES_CM,
                F8 = 2,
            };

            public CEnumField<EAuthentication> m_eAuthentication = new CEnumField<EAuthentication>();
            public CEnumField<ECipher> m_eCipher = new CEnumField<ECipher>();
            public CBinaryField m_btMasterKey = new CBinaryField();
            public CBinaryField m_btMasterSalt = new CBinaryField();
        }

        public EncryptionV2 ieEncryptionV2 = new EncryptionV2();

        #endregion
    }
}
