/*
 * Wraps three whole messages (the basic call control, the bearer details and the signaling
 * extras), each inside its own element whose single Message field holds a full message of that
 * type. The shared instance comes from Instance, set once by the static initializer.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Call signaling between the client and the connection server: the call control message
    /// itself plus the bearer (media) and the charging details, each carried as a whole message.
    /// </summary>
    public class CallControlMessage : CMessage
    {
        #region construction

        static CallControlMessage _instance = new CallControlMessage();

        public static CallControlMessage Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region IE's

        public class SimpleCallControlMessage : CIE
        {
            /// <summary>
            /// Each element class has the same name as the message it carries, and inside it that
            /// name means the element itself; global:: makes the field's type the namespace-level
            /// message instead.
            /// </summary>
            public CMessageField<global::Messages.SimpleCallControlMessage> Message = new CMessageField<global::Messages.SimpleCallControlMessage>();
        }

        public SimpleCallControlMessage ieSimpleCallControlMessage = new SimpleCallControlMessage();

        public class AdditionalCallControlVoipBearerMessage : CIE
        {
            public CMessageField<global::Messages.AdditionalCallControlVoipBearerMessage> Message = new CMessageField<global::Messages.AdditionalCallControlVoipBearerMessage>();
        }

        public AdditionalCallControlVoipBearerMessage ieAdditionalCallControlVoipBearerMessage = new AdditionalCallControlVoipBearerMessage();

        public class AdditionalCynotorVoipSignalingMessage : CIE
        {
            public CMessageField<global::Messages.AdditionalCynotorVoipSignalingMessage> Message = new CMessageField<global::Messages.AdditionalCynotorVoipSignalingMessage>();
        }

        public AdditionalCynotorVoipSignalingMessage ieAdditionalCynotorVoipSignalingMessage = new AdditionalCynotorVoipSignalingMessage();

        #endregion
    }
}
