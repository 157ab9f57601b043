/*
 * Outcome of deleting a phone number: plain success, or failure with a description.
 */
namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer
{
    public interface IDeletePhoneNr
    {
        void IDeletePhoneNrSuccess(object systemReference, object clientReference);
        void IDeletePhoneNrFailed(object systemReference, object clientReference, string description);
    }
}
