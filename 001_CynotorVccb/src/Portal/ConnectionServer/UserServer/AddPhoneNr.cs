/*
 * Asks the user server to add a phone number to a user and reports the outcome to an IAddPhoneNr
 * caller. Start fills the shared UserServerMessage instance with the add request and passes it to
 * CUserServer.Start with this object as the IUserServer callback. CUserServer wraps the request
 * for the connection server and, when the reply arrives, decodes the user-server message and calls
 * back here. The reply is turned into one of two caller calls: success with the number, or failure
 * with a description and a result code.
 */
using System;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer
{
    public class AddPhoneNr : IUserServer
    {
        /// <summary>
        /// Set only after CUserServer.Start succeeds; unlike the CUserServer layer, this class
        /// never sets it back to null.
        /// </summary>
        IAddPhoneNr _Interface;

        public static bool Start(
            IAddPhoneNr interFace,
            object clientReference,
            out object systemReference,
            string username,
            string phonenumber,
            Messages.UserServerMessage.EPhoneNrType phonenumberType,
            Enums.EPlatform platform)
        {
            using (CLogTrace.FunctionEntry())
            {
                systemReference = null;
                AddPhoneNr IUserServer = new AddPhoneNr();

                // The same static UserServerMessage instance is used by every user-server request,
                // so it is cleared before the add request is written into it.
                Messages.UserServerMessage.Instance.Clear ();
                Messages.UserServerMessage.Instance.ieMessageType.Present = true;
                Messages.UserServerMessage.Instance.ieMessageType.eMessageType = Messages.UserServerMessage.EMessageType.AddPhoneNr;
                Messages.UserServerMessage.Instance.ieUserName.Present = true;
                Messages.UserServerMessage.Instance.ieUserName.sUserName = username;
                Messages.UserServerMessage.Instance.iePhoneNumber.Present = true;
                Messages.UserServerMessage.Instance.iePhoneNumber.Number = phonenumber;
                Messages.UserServerMessage.Instance.iePhoneNumberType.Present = true;
                Messages.UserServerMessage.Instance.iePhoneNumberType.Type = phonenumberType;
                Messages.UserServerMessage.Instance.iePlatform.Present = true;
                Messages.UserServerMessage.Instance.iePlatform.ePlatform = platform;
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
                // Goes to CConnectionServer directly. The system reference came from
                // CUserServer.Start, which obtained it from CConnectionServer.Start.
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
                // A failure from a lower layer carries no user-server result, so the result code
                // is reported as 0.
                _Interface.IAddPhoneNrFailed(
                    systemReference,
                    clientReference,
                    description,
                    0);
            }
        }

        void IUserServer.IMessage(
            object systemReference,
            object clientReference,
            Messages.UserServerMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                // The add request expects only a final reply, so an interim message is logged and
                // otherwise ignored.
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
                if (message.ieResult.Present)
                {
                    if (message.ieResult.bSuccess)
                    {
                        // Success also requires the phone number IE in the reply. The last
                        // argument tells only whether a verify-type IE is present in the reply,
                        // not its value.
                        if (message.iePhoneNumber.Present)
                        {
                            _Interface.IAddPhoneNrSuccess(
                                systemReference,
                                clientReference,
                                message.iePhoneNumber.Number.Value,
                                message.ieVerifyType.Present);
                        }
                        else
                        {
                            // On these failure paths the server's own iResult is passed on, while
                            // a reply with no result IE at all gets 0.
                            _Interface.IAddPhoneNrFailed(
                                systemReference,
                                clientReference,
                                "The IE PhoneNumber is missing from the message",
                                message.ieResult.iResult);
                        }
                    }
                    else
                    {
                        _Interface.IAddPhoneNrFailed(
                            systemReference,
                            clientReference,
                            message.ieResult.sDescription,
                            message.ieResult.iResult);
                    }
                }
                else
                {
                    _Interface.IAddPhoneNrFailed(
                        systemReference,
                        clientReference,
                        "Missing IE Result in UserServerMessage",
                        0);
                }
            }
        }
        #endregion
    }
}
