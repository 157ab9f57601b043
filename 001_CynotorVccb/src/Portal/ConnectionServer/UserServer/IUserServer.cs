/*
 * Callback contract for a user server connection: failure text, an incoming UserServerMessage, or
 * a success reply message.
 */
using Messages;
using Cynotor.Ng.Messaging;



namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer
{


    interface IUserServer
    {
        void IFailed(object systemReference, object clientReference, string description);
        void IMessage(object systemReference, object clientReference, UserServerMessage message);
        void ISuccess(object systemReference, object clientReference, UserServerMessage message);
    }
}
