/*
 * Asks the user server to remove a phone number from a user and reports success or failure to an
 * IDeletePhoneNr caller. Start writes a delete request holding only the user name and number into
 * the shared UserServerMessage instance, then hands it to CUserServer.Start with this object
 * registered for the reply. The outcome comes back through ISuccess after CUserServer has decoded
 * the user-server message.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer
{
    public class DeletePhoneNr : IUserServer
    {
        IDeletePhoneNr _Interface;

        public static bool Start(
            IDeletePhoneNr interFace,
            object clientReference,
            out object systemReference,
            string username,
            string phonenumber)
        {
            using (CLogTrace.FunctionEntry())
            {
                systemReference = null;
                DeletePhoneNr IUserServer = new DeletePhoneNr();

                // Cleared first because this static instance is shared with the other user-server
                // requests, such as the add request.
                Messages.UserServerMessage.Instance.Clear ();
                Messages.UserServerMessage.Instance.ieMessageType.Present = true;
                Messages.UserServerMessage.Instance.ieMessageType.eMessageType = Messages.UserServerMessage.EMessageType.DeletePhoneNr;
                Messages.UserServerMessage.Instance.ieUserName.Present = true;
                Messages.UserServerMessage.Instance.ieUserName.sUserName = username;
                Messages.UserServerMessage.Instance.iePhoneNumber.Present = true;
                Messages.UserServerMessage.Instance.iePhoneNumber.Number = phonenumber;
                if (CUserServer.Start(
                    IUserServer,
                    clientReference,
                    out systemReference,
                    Messages.UserServerMessage.Instance))
                {
                    IUserServer._Interface = interFace;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static void Cancel(object systemReference)
        {
            using (CLogTrace.FunctionEntry())
            {
                // The system reference is the one CUserServer.Start obtained from
                // CConnectionServer.Start, so cancellation goes straight to CConnectionServer.
                CConnectionServer.Cancel(systemReference);
            }
        }

        #region Implementation of IUserServer
        void IUserServer.IFailed(
            object systemReference,
            object clientReference,
            string description)
        {
            using (CLogTrace.FunctionEntry())
            {
                // Failures from the layers below, such as an undecodable reply seen in
                // CUserServer, arrive here and are passed on as a delete failure with the same
                // text.
                _Interface.IDeletePhoneNrFailed(
                    systemReference,
                    clientReference,
                    description);
            }
        }

        void IUserServer.IMessage(
            object systemReference,
            object clientReference,
            Messages.UserServerMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                // Only a final reply is expected, so an interim message is logged and dropped.
                cynotor.ng.logtrace.Log("Unexpected message received");
            }
        }

        void IUserServer.ISuccess(
            object systemReference,
            object clientReference,
            Messages.UserServerMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                // Only the result IE is checked; a success needs no payload or echoed number, and
                // the stored interface is not cleared on any path.
                if (message.ieResult.Present)
                {
                    if (message.ieResult.bSuccess)
                    {
                        _Interface.IDeletePhoneNrSuccess(
                            systemReference,
                            clientReference);
                    }
                    else
                    {
                        _Interface.IDeletePhoneNrFailed(
                            systemReference,
                            clientReference,
                            message.ieResult.sDescription);
                    }
                }
                else
                {
                    _Interface.IDeletePhoneNrFailed(
                        systemReference,
                        clientReference,
                        "Missing IE Result in UserServerMessage");
                }
            }
        }
        #endregion
    }
}
