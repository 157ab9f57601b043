/*
 * Callback contract for a verification server connection: failure text, an incoming
 * VerificationServerMessage, or a success reply, each with both reference objects passed back.
 */
using Messages;
using Cynotor.Ng.Messaging;



namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer.VerificationServer
{

    interface IVerificationServer
    {
        void IFailed(object systemReference, object clientReference, string description);
        void IMessage(object systemReference, object clientReference, VerificationServerMessage message);
        void ISuccess(object systemReference, object clientReference, VerificationServerMessage message);
    }
}
