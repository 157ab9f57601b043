/*
 * Hands out call reference numbers from one shared counter, and unpacks a received client/server
 * message into typed event data. The generator is used through its single Instance; each call
 * returns the next number, starting at 1. MessageEventArgs copies each information element whose
 * Present flag is set into a matching property, so absent elements leave their property at its
 * default.
 */
using System;
using Messages;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng;

namespace Cynotor.Vccb
{
    class CallReferenceGenerator
    {
        /// <summary>
        /// Private so that Instance is the only object of this type.
        /// </summary>
        private CallReferenceGenerator()
        { }

        /// <summary>
        /// Static, so the count is shared by every caller of Instance and lasts for the process
        /// lifetime.
        /// </summary>
        private static uint reference = 1;

        public static readonly CallReferenceGenerator Instance = new CallReferenceGenerator();

        public uint GetCallReference()
        {
            // The trace scope wraps the increment, and it is disposed after the return value is
            // taken.
            using (CLogTrace.FunctionEntry(0))
            {
                // Post-increment returns the current value, then advances it: the first call gives
                // 1, the second 2.
                return reference++;
            }
        }
    }


    class MessageEventArgs: EventArgs
    {
        public MessageEventArgs(VoipClientAndConnectionServerMessage Source)
        {
            if (Source.ieUserAccountMessage.Present)
                UserAccountMessage = Source.ieUserAccountMessage.Message.Value;

            // The three call-control sub-elements are nested in this element, so they are read
            // only when it is present.
            if (Source.ieCallControlMessage.Present)
            {
                if (Source.ieCallControlMessage.Message.Value.ieSimpleCallControlMessage.Present)
                    SimpleCallControlMessage = Source.ieCallControlMessage.Message.Value.ieSimpleCallControlMessage.Message.Value;

                if (Source.ieCallControlMessage.Message.Value.ieAdditionalCallControlVoipBearerMessage.Present)
                    AdditionalCallControlVoipBearerMessage = Source.ieCallControlMessage.Message.Value.ieAdditionalCallControlVoipBearerMessage.Message.Value;

                if (Source.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Present)
                    AdditionalCynotorVoipSignalingMessage = Source.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Message.Value;
            }

            if (Source.iePhone2PhoneMessage.Present)
                Phone2PhoneMessage = Source.iePhone2PhoneMessage.Message.Value;

            if (Source.ieLocalAccessMessage.Present)
                LocalAccessMessage = Source.ieLocalAccessMessage.Message.Value;

            if (Source.ieSmsMessage.Present)
                SmsMessage = Source.ieSmsMessage.Message.Value;

            if (Source.iePortalMessage.Present)
                PortalMessage = Source.iePortalMessage.Message.Value;
        }

        public UserAccountMessage UserAccountMessage { get; private set; }
        public SimpleCallControlMessage SimpleCallControlMessage { get; private set; }
        public AdditionalCallControlVoipBearerMessage AdditionalCallControlVoipBearerMessage { get; private set; }
        public AdditionalCynotorVoipSignalingMessage AdditionalCynotorVoipSignalingMessage { get; private set; }
        public Phone2PhoneMessage Phone2PhoneMessage { get; private set; }
        /// <summary>
        /// Filled from the local access element even though its type is GsmProxyMessage.
        /// </summary>
        public GsmProxyMessage LocalAccessMessage { get; private set; }
        public SmsMessage SmsMessage { get; private set; }
        public PortalMessage PortalMessage { get; private set; }
    }
}
