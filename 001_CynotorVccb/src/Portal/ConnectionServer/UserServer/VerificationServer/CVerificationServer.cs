/*
 * Runs a verification-server exchange one level below the user server and relays its replies to an
 * IVerificationServer caller. Start puts the VerificationServerMessage as payload into the shared
 * UserServerMessage instance, tagged as a verification-server message, and hands that to
 * CUserServer.Start. CUserServer in turn wraps it in a connection-server message, giving three
 * nested layers. Replies climb back up: CUserServer decodes the user-server message and calls this
 * object's IUserServer methods, which decode the inner payload into the shared
 * VerificationServerMessage instance and forward it. Any failure is reported to the caller and the
 * interface is then dropped.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb.Portal.ConnectionServer.UserServer.VerificationServer
{
    internal class CVerificationServer : IUserServer
    {
        /// <summary>
        /// Set only once CUserServer.Start has succeeded, and set to null after any failure has
        /// been reported.
        /// </summary>
        IVerificationServer _Interface;

        public static bool Start(
            IVerificationServer interFace,
            object clientReference,
            out object systemReference,
            Messages.VerificationServerMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                systemReference = null;
                CVerificationServer IVerificationServer = new CVerificationServer();
                CLogTrace.TraceMultiLineFunctionParameter("VerificationServerMessage", message);

                // UserServerMessage.Instance is shared with the other user-server requests, so it
                // is cleared before this request's type and payload are set.
                Messages.UserServerMessage.Instance.Clear();
                Messages.UserServerMessage.Instance.ieMessageType.Present = true;
                Messages.UserServerMessage.Instance.ieMessageType.eMessageType = Messages.UserServerMessage.EMessageType.VerificationServerMessage;
                Messages.UserServerMessage.Instance.iePayload.Present = true;
                Messages.UserServerMessage.Instance.iePayload.Data = message;
                if (CUserServer.Start(
                    IVerificationServer,
                    clientReference,
                    out systemReference,
                    Messages.UserServerMessage.Instance))
                {
                    IVerificationServer._Interface = interFace;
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
                // Cancels through CUserServer, which passes the reference on to CConnectionServer.
                CUserServer.Cancel(systemReference);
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
                // Failures from the layers below are forwarded unchanged, and the interface is
                // cleared after the caller has been told.
                _Interface.IFailed(systemReference, clientReference, description);
                _Interface = null;
            }
        }

        void IUserServer.IMessage(
            object systemReference,
            object clientReference,
            Messages.UserServerMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                if (message.iePayload.Present)
                {
                    // Decodes into the shared VerificationServerMessage.Instance; the caller
                    // receives that shared object, which a later decode overwrites.
                    if (Messages.VerificationServerMessage.Instance.Decode(message.iePayload.Data))
                    {
                        CLogTrace.TraceMultiLineFunctionParameter("VerificationServerMessage", Messages.VerificationServerMessage.Instance);
                        _Interface.IMessage(
                            systemReference,
                            clientReference,
                            Messages.VerificationServerMessage.Instance);
                    }
                    else
                    {
                        // A bad interim payload ends the exchange: notify the caller, cancel
                        // through CUserServer, then drop the interface, which must still be set
                        // for the IFailed call.
                        _Interface.IFailed(
                            systemReference,
                            clientReference,
                            "Undecodable Payload in UserServerMessage");
                        CUserServer.Cancel(systemReference);
                        _Interface = null;
                    }
                }
                else
                {
                    _Interface.IFailed(
                        systemReference,
                        clientReference,
                        "Missing IE Payload in UserServerMessage");
                    CUserServer.Cancel(systemReference);
                    _Interface = null;
                }
            }
        }

        void IUserServer.ISuccess(
            object systemReference,
            object clientReference,
            Messages.UserServerMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                // The result IE here belongs to the user-server message and is read through
                // bSuccess and sDescription, not the m_-prefixed fields of the connection-server
                // message.
                if (message.ieResult.Present)
                {
                    if (message.ieResult.bSuccess)
                    {
                        if (message.iePayload.Present)
                        {
                            // Success is forwarded only when the user-server result is positive
                            // and its payload is present and decodes as a verification-server
                            // message.
                            if (Messages.VerificationServerMessage.Instance.Decode(message.iePayload.Data))
                            {
                                CLogTrace.TraceMultiLineFunctionParameter("VerificationServerMessage", Messages.VerificationServerMessage.Instance);
                                _Interface.ISuccess(
                                    systemReference,
                                    clientReference,
                                    Messages.VerificationServerMessage.Instance);
                            }
                            else
                            {
                                _Interface.IFailed(
                                    systemReference,
                                    clientReference,
                                    "Undecodable Payload in UserServerMessage");
                                _Interface = null;
                            }
                        }
                        else
                        {
                            _Interface.IFailed(
                                systemReference,
                                clientReference,
                                "Missing IE Payload in USerServerMessage");
                            _Interface = null;
                        }
                    }
                    else
                    {
                        // The user server's description is passed through as the failure text.
                        _Interface.IFailed(
                            systemReference,
                            clientReference,
                            message.ieResult.sDescription);
                        _Interface = null;
                    }
                }
                else
                {
                    // These final-reply failures report and drop the interface without calling
                    // CUserServer.Cancel.
                    _Interface.IFailed(
                        systemReference,
                        clientReference,
                        "Missing IE Result in UserServerMessage");
                    _Interface = null;
                }
            }
        }
        #endregion
    }
}
