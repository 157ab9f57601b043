/*
 * Callback contract for the connection server: failure text, an incoming ConnectionServerMessage,
 * or a success reply message.
 */
using Messages;
using Cynotor.Ng.Messaging;



namespace Cynotor.Vccb.Portal
{


    interface IConnectionServer
    {
        void IFailed(object systemReference, object clientReference, string description);
        void IMessage(object systemReference, object clientReference, ConnectionServerMessage message);
        void ISuccess(object systemReference, object clientReference, ConnectionServerMessage message);

    }
}
