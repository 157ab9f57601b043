/*
 * Callback contract for an error server connection: failure text, an incoming ErrorServerMessage,
 * or a stop carrying a message.
 */
using Messages;
using Cynotor.Ng.Messaging;



namespace Cynotor.Vccb.Portal.ConnectionServer
{


    interface IErrorServer
    {
        void IFailed(object systemReference, object clientReference, string description);
        void IMessage(object systemReference, object clientReference, ErrorServerMessage message);
        void IStopped(object systemReference, object clientReference, ErrorServerMessage message);
    }
}
