/*
 * Outcome of adding a phone number: success with number and verified flag, or failure with text
 * and code.
 */
namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer
{
    public interface IAddPhoneNr
    {
        void IAddPhoneNrSuccess(object systemReference, object clientReference, string phonenumber, bool verified);
        void IAddPhoneNrFailed(object systemReference, object clientReference, string description, int ierror);
    }
}
