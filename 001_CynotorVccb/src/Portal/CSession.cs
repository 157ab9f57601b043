/*
 * Opens VOIP sessions over an existing connection and keeps the outbound ones in a process-wide
 * list. Start wraps the caller's message in a portal message tagged as a VOIP session message. It
 * stamps that message with the next value of a static counter as a sender-created session id,
 * sends it on the connection, then records a Session holding the connection, id, callback
 * interface and client reference. The Session object itself is handed back as the opaque system
 * reference, so Cancel and lookups through SessionList.Get by connection and id all work on that
 * same object.
 */
using System;
using System.Linq;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

namespace Cynotor.Vccb.Portal
{
    public class Session
    {
        /// <summary>
        /// Shared by every Start call and post-incremented, so the first session gets id 0 and the
        /// next gets 1. The id is used up even when the send that follows throws.
        /// </summary>
        static uint _NextSessionId;
        internal uint _SessionId;
        internal ISession _Interface;
        /// <summary>
        /// Client Reference associated with a System Reference owned by a 
        /// Connection.
        /// </summary>
        internal object _ClientReference;
        /// <summary>
        /// The connection the session was opened on; SessionList.Get compares it by reference,
        /// together with the session id.
        /// </summary>
        internal object _SystemReferenceConnection;

        public static bool Start(object systemReferenceConnection,
            ISession interFace,
            object clientReference,
            out object systemReference,
            CMessage message)
        {
            using (CLogTrace.FunctionEntry())
            {
                try
                {
                    Messages.VoipClientAndConnectionServerMessage VOIPMessage = new Messages.VoipClientAndConnectionServerMessage();
                    VOIPMessage.iePortalMessage.Present = true;
                    VOIPMessage.iePortalMessage.Message.Value.ieMessageType.Present = true;
                    VOIPMessage.iePortalMessage.Message.Value.ieMessageType.m_eMessageType.Value = Messages.PortalMessage.MessageType.EMessageType.VOIPSessionMessage;
                    VOIPMessage.iePortalMessage.Message.Value.ieSessionId.Present = true;
                    VOIPMessage.iePortalMessage.Message.Value.ieSessionId.m_bIdCreatedBySender = true;
                    VOIPMessage.iePortalMessage.Message.Value.ieSessionId.m_uiId = _NextSessionId++;
                    VOIPMessage.iePortalMessage.Message.Value.iePayload.Present = true;
                    VOIPMessage.iePortalMessage.Message.Value.iePayload.Data = message;
                    ((Connection)systemReferenceConnection).Send(VOIPMessage);
                    Session Session = new Session(
                        systemReferenceConnection,
                        VOIPMessage.iePortalMessage.Message.Value.ieSessionId.m_uiId,
                        interFace,
                        clientReference);
                    // The session is listed only after Send has returned, so a send that throws
                    // leaves nothing in the list to remove.
                    SessionList.Instance.Add(Session);
                    systemReference = Session;
                    return true;
                }
                catch(Exception)
                {
                    systemReference = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// Expects the object Start returned. Passing null gets through the cast but throws when
        /// SessionList.Remove calls Clear on it.
        /// </summary>
        public static void Cancel (
            object systemReference)
        {
            using (CLogTrace.FunctionEntry())
            {
                Session Session = (Session)systemReference;
                SessionList.Instance.Remove(Session);
                // Remove has already cleared this session, so this call only sets the same three
                // fields to null again.
                Session.Clear();
            }
        }

        internal Session(
            object systemReferenceConnection,
            uint sessionId,
            ISession interFace,
            object clientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
                _SystemReferenceConnection = systemReferenceConnection;
                _SessionId = sessionId;
                _Interface = interFace;
                _ClientReference = clientReference;
            }
        }

        internal void Clear()
        {
            using (CLogTrace.FunctionEntry())
            {
                _SystemReferenceConnection = null;
                _Interface = null;
                _ClientReference = null;
            }
        }
    }

    /// <summary>
    /// Single shared registry of the sessions created by Session.Start; entries leave it only
    /// through Remove.
    /// </summary>
    internal class SessionList
    {
        private static readonly SessionList _instance = new SessionList();
        internal static SessionList Instance
        {
            get { return _instance; }
        }

        // Outbound only
        System.Collections.Generic.List<Session> _OutboundSessionList = new System.Collections.Generic.List<Session>();

        public void Add(Session session)
        {
            using (CLogTrace.FunctionEntry())
            {
                _OutboundSessionList.Add(session);
            }
        }

        public void Remove(Session session)
        {
            using (CLogTrace.FunctionEntry())
            {
                // Cleared before being dropped, so the session stops holding the connection,
                // interface and client reference even if a caller still keeps the object.
                session.Clear();
                _OutboundSessionList.Remove(session);
            }
        }

        /// <summary>
        /// Matches on the connection reference and the session id together. Returns null when
        /// nothing matches, and SingleOrDefault throws if two listed sessions share both values.
        /// </summary>
        public Session Get(
            object systemReferenceConnection,
            uint sessionId)
        {
            using (CLogTrace.FunctionEntry())
            {
                return _OutboundSessionList.SingleOrDefault(x =>
                    x._SystemReferenceConnection == systemReferenceConnection &&
                    x._SessionId == sessionId);
            }
        }
    }
}
