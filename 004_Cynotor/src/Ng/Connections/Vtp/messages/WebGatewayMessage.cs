using System;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp.messages
{
    /// <summary>
    /// A web request to the "vtpwebgateway" end point and the chunks of its answer.
    /// </summary>
    public class WebGatewayMessage : CMessage
    {
        #region IE's

        public class MessageType : CIE
        {
            public enum EMessageType
            {
                WebRequestData,
            };

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class Url : CIE
        {
            public CStringField url = new CStringField();
        }

        public Url ieUrl = new Url();

        /// <summary>
        /// One request parameter.
        /// </summary>
        public class KeyValuePair : CIE
        {
            public CStringField key = new CStringField();
            public CStringField value = new CStringField();
        }

        public CIEArray<KeyValuePair> ieKeyValuePair = new CIEArray<KeyValuePair>();

        public class HttpResultCode : CIE
        {
            public CIntField resultCode = new CIntField();
        }

        public HttpResultCode ieHttpResultCode = new HttpResultCode();

        /// <summary>
        /// One chunk of the answer's body.
        /// </summary>
        public class BinaryData : CIE
        {
            public CBinaryField data = new CBinaryField();
        }

        public BinaryData ieBinaryData = new BinaryData();

        #endregion
    }
}
