/*
 * Runs a local-access request as one connection-server operation and passes its replies to an
 * ILocalAccessServer caller. Start puts the LocalAccessMessage into the shared
 * ConnectionServerMessage instance as payload, tagged as a local-access message, and hands it to
 * CConnectionServer with this object registered for the replies. Interim replies arrive in
 * IMessage, the final reply in ISuccess and failures from below in IFailed. The payload of each
 * reply is decoded into the shared LocalAccessMessage instance before the caller sees it, and once
 * any failure is reported the caller's interface is released.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb.Portal.ConnectionServer
{
    internal class CLocalAccessServer : IConnectionServer
    {
        /// <summary>
        /// Holds the caller's callback between Start and the final reply; it stays null if Start
        /// fails and becomes null after a failure is reported.
        /// </summary>
        ILocalAccessServer _Interface;

        public static bool Start(
            ILocalAccessServer interFace,
            object clientReference,
            out object systemReference,
            Messages.LocalAccessMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                systemReference = null;
                CLocalAccessServer LocalAccessServer = new CLocalAccessServer();
                CLogTrace.TraceMultiLineFunctionParameter("LocalAccessMessage", message);

                // The static ConnectionServerMessage instance is shared with the other
                // connection-server clients, so it is cleared before this request fills it.
                Messages.ConnectionServerMessage.Instance.Clear();
                Messages.ConnectionServerMessage.Instance.ieMessageType.Present = true;
                Messages.ConnectionServerMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.ConnectionServerMessage.MessageType.EMessageType.LocalAccessMessage;
                Messages.ConnectionServerMessage.Instance.iePayload.Present = true;
                Messages.ConnectionServerMessage.Instance.iePayload.Data = message;
                if (CConnectionServer.Start(
                    LocalAccessServer,
                    clientReference,
                    out systemReference,
                    Messages.ConnectionServerMessage.Instance))
                {
                    // Stored only after CConnectionServer.Start reports success, so a failed start
                    // leaves no reference to the caller.
                    LocalAccessServer._Interface = interFace;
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
                // Cancels with the reference CConnectionServer.Start handed out; nothing else is
                // tracked here.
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
                // Forwards the failure text as it is, then drops the interface once the caller has
                // been told.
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
                    // The decoded result lives in the shared LocalAccessMessage.Instance, which is
                    // what the caller receives, and a later decode overwrites it.
                    if (Messages.LocalAccessMessage.Instance.Decode(message.iePayload.Data))
                    {
                        CLogTrace.TraceMultiLineFunctionParameter("LocalAccessMessage", Messages.LocalAccessMessage.Instance);
                        _Interface.IMessage(
                            systemReference,
                            clientReference,
                            Messages.LocalAccessMessage.Instance);
                    }
                    else
                    {
                        // A payload that does not decode is fatal to the operation: notify the
                        // caller, cancel the connection-server operation, then drop the interface
                        // in that order, because the notification needs the interface.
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
                    // An interim message with no payload is handled the same way as an undecodable
                    // one, with this fixed description.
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
                // The final reply is accepted only if it carries a result, that result says
                // success, and a payload is present and decodes; the caller then gets IStopped
                // with the decoded message and the interface stays set.
                if (message.ieResult.Present)
                {
                    if (message.ieResult.m_bSuccess)
                    {
                        if (message.iePayload.Present)
                        {
                            if (Messages.LocalAccessMessage.Instance.Decode(message.iePayload.Data))
                            {
                                CLogTrace.TraceMultiLineFunctionParameter("LocalAccessMessage", Messages.LocalAccessMessage.Instance);
                                _Interface.IStopped(
                                    systemReference,
                                    clientReference,
                                    Messages.LocalAccessMessage.Instance);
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
                        // A negative result hands the server's m_sDescription to the caller as the
                        // failure text.
                        _Interface.IFailed(
                            systemReference,
                            clientReference,
                            message.ieResult.m_sDescription);
                        _Interface = null;
                    }
                }
                else
                {
                    // These final-reply failures report and release the interface without calling
                    // CConnectionServer.Cancel.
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
