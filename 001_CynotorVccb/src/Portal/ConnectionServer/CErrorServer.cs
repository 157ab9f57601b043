/*
 * Runs an error-server request as one operation on the connection server and routes its replies to
 * a caller-supplied IErrorServer. Start wraps the ErrorServerMessage in the shared
 * ConnectionServerMessage instance, tagged as an error-server message, and registers this object
 * with CConnectionServer as the callback. Replies arrive through the IConnectionServer methods:
 * IMessage for interim messages, ISuccess for the final result and IFailed for a failure reported
 * from below. IMessage and ISuccess decode the payload into the shared ErrorServerMessage instance
 * before forwarding it, and every failure path reports to the caller first and then drops the
 * stored interface.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb.Portal.ConnectionServer
{
    internal class CErrorServer : IConnectionServer
    {
        /// <summary>
        /// The caller's callback. It is set only once CConnectionServer.Start succeeds and set to
        /// null after any failure has been reported.
        /// </summary>
        IErrorServer _Interface;

        public static bool Start(
            IErrorServer interFace,
            object clientReference,
            out object systemReference,
            Messages.ErrorServerMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                systemReference = null;
                CErrorServer ErrorServer = new CErrorServer();
                CLogTrace.TraceMultiLineFunctionParameter("ErrorServerMessage", message);

                // ConnectionServerMessage.Instance is one static object reused by every
                // connection-server request, so it is cleared before the new type and payload are
                // written into it.
                Messages.ConnectionServerMessage.Instance.Clear();
                Messages.ConnectionServerMessage.Instance.ieMessageType.Present = true;
                Messages.ConnectionServerMessage.Instance.ieMessageType.m_eMessageType.Value = Messages.ConnectionServerMessage.MessageType.EMessageType.ErrorServerMessage;
                Messages.ConnectionServerMessage.Instance.iePayload.Present = true;
                Messages.ConnectionServerMessage.Instance.iePayload.Data = message;
                if (CConnectionServer.Start(
                    ErrorServer,
                    clientReference,
                    out systemReference,
                    Messages.ConnectionServerMessage.Instance))
                {
                    // Assigned only on success; if CConnectionServer.Start fails, the new object
                    // is dropped and the caller's interface is never kept.
                    ErrorServer._Interface = interFace;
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
                // The system reference is the one CConnectionServer.Start produced, so cancelling
                // is handed straight to it.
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
                // The caller is told first, while the interface is still held; clearing it
                // afterwards ends this object's link to the caller.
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
                    // Decodes into the shared ErrorServerMessage.Instance, so the caller receives
                    // that shared object, which the next decode overwrites.
                    if (Messages.ErrorServerMessage.Instance.Decode(message.iePayload.Data))
                    {
                        CLogTrace.TraceMultiLineFunctionParameter("ErrorServerMessage", Messages.ErrorServerMessage.Instance);
                        _Interface.IMessage(
                            systemReference,
                            clientReference,
                            Messages.ErrorServerMessage.Instance);
                    }
                    else
                    {
                        // An undecodable interim message ends the operation. The caller is
                        // notified, the connection-server operation is cancelled, and only then is
                        // the interface dropped, because IFailed needs it.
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
                // Four checks run in order: result present, success flag set, payload present,
                // payload decodable. Only when all four pass is IStopped called, and the interface
                // is then kept.
                if (message.ieResult.Present)
                {
                    if (message.ieResult.m_bSuccess)
                    {
                        if (message.iePayload.Present)
                        {
                            if (Messages.ErrorServerMessage.Instance.Decode(message.iePayload.Data))
                            {
                                CLogTrace.TraceMultiLineFunctionParameter("ErrorServerMessage", Messages.ErrorServerMessage.Instance);
                                _Interface.IStopped(
                                    systemReference,
                                    clientReference,
                                    Messages.ErrorServerMessage.Instance);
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
                        // The server reported failure and its description is passed through
                        // unchanged. For example, a result with m_bSuccess false and description
                        // "busy" becomes IFailed(..., "busy").
                        _Interface.IFailed(
                            systemReference,
                            clientReference,
                            message.ieResult.m_sDescription);
                        _Interface = null;
                    }
                }
                else
                {
                    // Unlike the same failures in IMessage, the failure paths of the final reply
                    // do not call CConnectionServer.Cancel; they only report and drop the
                    // interface.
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
