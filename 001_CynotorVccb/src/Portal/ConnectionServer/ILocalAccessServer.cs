/*
 * Callback contract for a local access server connection: failure text, an incoming
 * LocalAccessMessage, or a stop carrying a message.
 */
using Messages;
using Cynotor.Ng.Messaging;



namespace Cynotor.Vccb.Portal.ConnectionServer
{


    interface ILocalAccessServer
    {
        void IFailed(object systemReference, object clientReference, string description);
        void IMessage(object systemReference, object clientReference, LocalAccessMessage message);
        void IStopped(object systemReference, object clientReference, LocalAccessMessage message);
    }
}
