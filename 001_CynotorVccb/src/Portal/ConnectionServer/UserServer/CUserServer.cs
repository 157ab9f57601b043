/*
 * Carries user-server requests over the connection server and returns the decoded user-server
 * replies to an IUserServer handler such as AddPhoneNr, DeletePhoneNr or CVerificationServer.
 * Start puts the UserServerMessage into the shared ConnectionServerMessage instance as payload,
 * tagged as a user-server message, and registers this object with CConnectionServer. Replies come
 * back through the IConnectionServer methods, and each one decodes the payload into the shared
 * UserServerMessage instance before handing it up. Unlike CErrorServer and CLocalAccessServer,
 * this class passes the final reply on as ISuccess rather than IStopped.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer
{
    internal class CUserServer : IConnectionServer
    {
        /// <summary>
        /// The handler one level up, such as AddPhoneNr. It is set after a successful start and set
        /// to null once a failure has been reported.
        /// </summary>
        IUserServer _Interface;

        public static bool Start(
            IUserServer interFace,
            object clientReference,
            out object systemReference,
            Messages.UserServerMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                systemReference = null;
                CUserServer UserServer = new CUserServer();
                CLogTrace.TraceMultiLineFunctionParameter("UserServerMessage", message);

                // ConnectionServerMessage.Instance is reused by every connection-server request,
                // so it is cleared before the user-server payload is attached.
                Messages.ConnectionServerMessage.Instance.Clear();
                Messages.ConnectionServerMessage.Instance.ieMessageType.Present = true;
                Messages.ConnectionServerMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.ConnectionServerMessage.MessageType.EMessageType.UserServerMessage;
                Messages.ConnectionServerMessage.Instance.iePayload.Present = true;
                Messages.ConnectionServerMessage.Instance.iePayload.Data = message;
                if (CConnectionServer.Start(
                    UserServer,
                    clientReference,
                    out systemReference,
                    Messages.ConnectionServerMessage.Instance))
                {
                    // Assigned only when CConnectionServer.Start returns true; on false the
                    // handler is never stored.
                    UserServer._Interface = interFace;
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
                CConnectionServer.Cancel(systemReference);
            }
        }

        #region Implementation of IConnectionServer
        void IConnectionServer.IFailed(
            object systemReference,
            object clientReference,
            string description)
        {
            using (CLogTrace.FunctionEntry())
            {
                // The handler gets the description as it is and translates it itself; AddPhoneNr,
                // for example, turns it into IAddPhoneNrFailed with code 0.
                _Interface.IFailed(systemReference, clientReference, description);
                _Interface = null;
            }
        }

        void IConnectionServer.IMessage(
            object systemReference,
            object clientReference,
            Messages.ConnectionServerMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                if (message.iePayload.Present)
                {
                    // Decoding into UserServerMessage.Instance overwrites the request that
                    // AddPhoneNr, DeletePhoneNr or CVerificationServer last built in that same
                    // object.
                    if (Messages.UserServerMessage.Instance.Decode(message.iePayload.Data))
                    {
                        CLogTrace.TraceMultiLineFunctionParameter("UserServerMessage", Messages.UserServerMessage.Instance);
                        _Interface.IMessage(
                            systemReference,
                            clientReference,
                            Messages.UserServerMessage.Instance);
                    }
                    else
                    {
                        // A bad interim payload ends the operation: notify the handler, cancel the
                        // connection-server operation, and only then clear the handler, which the
                        // notification still needs.
                        _Interface.IFailed(
                            systemReference,
                            clientReference,
                            "Undecodable Payload in ConnectionServerMessage");
                        CConnectionServer.Cancel(systemReference);
                        _Interface = null;
                    }
                }
                else
                {
                    _Interface.IFailed(
                        systemReference,
                        clientReference,
                        "Missing IE Payload in ConnectionServerMessage");
                    CConnectionServer.Cancel(systemReference);
                    _Interface = null;
                }
            }
        }

        void IConnectionServer.ISuccess(
            object systemReference,
            object clientReference,
            Messages.ConnectionServerMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                // A final reply must carry a result that says success and a payload that decodes
                // before it is passed up; each other case becomes IFailed followed by clearing the
                // handler.
                if (message.ieResult.Present)
                {
                    if (message.ieResult.m_bSuccess)
                    {
                        if (message.iePayload.Present)
                        {
                            if (Messages.UserServerMessage.Instance.Decode(message.iePayload.Data))
                            {
                                CLogTrace.TraceMultiLineFunctionParameter("UserServerMessage", Messages.UserServerMessage.Instance);
                                // The handler still checks the user-server result IE, so a success
                                // at this level can become a failure one level up. AddPhoneNr, for
                                // example, reports failure when that result has bSuccess false.
                                _Interface.ISuccess(
                                    systemReference,
                                    clientReference,
                                    Messages.UserServerMessage.Instance);
                            }
                            else
                            {
                                _Interface.IFailed(
                                    systemReference,
                                    clientReference,
                                    "Undecodable Payload in ConnectionServerMessage");
                                _Interface = null;
                            }
                        }
                        else
                        {
                            _Interface.IFailed(
                                systemReference,
                                clientReference,
                                "Missing IE Payload in ConnectionServerMessage");
                            _Interface = null;
                        }
                    }
                    else
                    {
                        // The connection server's m_sDescription becomes the failure text.
                        _Interface.IFailed(
                            systemReference,
                            clientReference,
                            message.ieResult.m_sDescription);
                        _Interface = null;
                    }
                }
                else
                {
                    // As with the other final-reply failures, nothing is cancelled here; the
                    // handler is told and then released.
                    _Interface.IFailed(
                        systemReference,
                        clientReference,
                        "Missing IE Result in ConnectionServerMessage");
                    _Interface = null;
                }
            }
        }
        #endregion
    }
}
