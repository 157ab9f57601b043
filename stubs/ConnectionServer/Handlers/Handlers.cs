// Stand-in connection server (Server.cs): the dispatch of requests and portal sessions to the
// handlers that stand in for the servers behind it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cynotor.Ng.Messaging;
using Messages;

namespace ConnectionServer
{
    /// <summary>
    /// Marks a handler of one request, named as Handlers.Dispatch names it: "UserAccount.X",
    /// "CallControl.X", "Phone2Phone.X", "GsmProxy.X", "Sms.X" (X the message type), or
    /// "Portal.X" (X the ConnectionServerMessage type of a portal session). A request handler is
    /// static void (Link, VoipClientAndConnectionServerMessage); a portal handler is static
    /// PortalAnswer (PortalSession, ConnectionServerMessage).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RequestAttribute : Attribute
    {
        public RequestAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>
    /// The final answer of a portal session: its ieResult and an optional payload.
    /// </summary>
    public record PortalAnswer(bool Success, string Description, CMessage Payload = null);

    /// <summary>
    /// All handlers, found by their Request attribute; everything runs under
    /// lock (cynotor.ng.synchronization).
    /// </summary>
    public static class Handlers
    {
        static readonly Dictionary<string, MethodInfo> Table = typeof(Handlers).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(m => m.GetCustomAttribute<RequestAttribute>() != null)
            .ToDictionary(m => m.GetCustomAttribute<RequestAttribute>().Name);

        internal static void Dispatch(Link link, VoipClientAndConnectionServerMessage message)
        {
            if (message.ieAckResponse.Present)
                link.Server.Record("AckResponse");
            if (message.ieAckRequest.Present)
            {
                link.Server.Record("AckRequest");
                var ack = new VoipClientAndConnectionServerMessage();
                ack.ieAckResponse.Present = true;
                link.Send(ack);
            }
            if (message.ieUserAccountMessage.Present)
                Handle(link, "UserAccount." + message.ieUserAccountMessage.Message.Value.ieMessageType.m_eMessageType.Value, message);
            if (message.ieCallControlMessage.Present)
            {
                CallControlMessage callControl = message.ieCallControlMessage.Message.Value;
                Handle(link, "CallControl." + (callControl.ieSimpleCallControlMessage.Present
                    ? callControl.ieSimpleCallControlMessage.Message.Value.ieMessageType.m_eMessageType.Value.ToString()
                    : callControl.ieAdditionalCynotorVoipSignalingMessage.Message.Value.ieMessageType.m_eMessageType.Value.ToString()), message);
            }
            if (message.iePhone2PhoneMessage.Present)
                Handle(link, "Phone2Phone." + message.iePhone2PhoneMessage.Message.Value.ieMessageType.m_eMessageType.Value, message);
            if (message.ieLocalAccessMessage.Present)
                Handle(link, "GsmProxy." + message.ieLocalAccessMessage.Message.Value.ieMessageType.m_eMessageType.Value, message);
            if (message.ieSmsMessage.Present)
                Handle(link, "Sms." + message.ieSmsMessage.Message.Value.ieMessageType.m_eMessageType.Value, message);
            if (message.iePortalMessage.Present)
                Portal(link, message.iePortalMessage.Message.Value);
        }

        static void Handle(Link link, string name, VoipClientAndConnectionServerMessage message)
        {
            link.Server.Record(name);
            if (Table.TryGetValue(name, out MethodInfo handler))
                handler.Invoke(null, new object[] { link, message });
        }

        /// <summary>
        /// A portal session the client opened: the request travels as a ConnectionServerMessage in
        /// the payload of a VOIPSessionMessage; the handler's answer goes back as Stopped with
        /// ieResult, a request without a handler as Failed.
        /// </summary>
        static void Portal(Link link, PortalMessage portal)
        {
            var request = new ConnectionServerMessage();
            if (!portal.iePayload.Present || !request.Decode(portal.iePayload.Data))
                return;
            var session = new PortalSession(link, portal.ieSessionId.m_uiId.Value, request.ieMessageType.m_eMessageType.Value);
            string name = "Portal." + session.Type;
            link.Server.Record(name);
            if (!Table.TryGetValue(name, out MethodInfo handler))
                session.Fail("No server for " + name);
            else if (handler.Invoke(null, new object[] { session, request }) is PortalAnswer answer)
                session.Stop(answer);
        }

        /// <summary>
        /// Attaches the error server's texts to a reply, as a failed request carries them.
        /// </summary>
        public static void Refuse(VoipClientAndConnectionServerMessage reply, string header, string shortText, string mediumText)
        {
            reply.ieErrorServerMessage.Present = true;
            ErrorServerMessage error = reply.ieErrorServerMessage.mMessage.Value;
            error.ieErrorInfo.Present = true;
            error.ieErrorInfo.sHeader = header;
            error.ieErrorInfo.sShortText = shortText;
            error.ieErrorInfo.eErrorType = ErrorServerMessage.ErrorInfo.EErrorType.Information;
            error.ieErrorInfo.ieMediumText.Present = true;
            error.ieErrorInfo.ieMediumText.sMediumText = mediumText;
        }

        /// <summary>
        /// Wraps a user account message for the client.
        /// </summary>
        public static VoipClientAndConnectionServerMessage Envelope(UserAccountMessage message)
        {
            var envelope = new VoipClientAndConnectionServerMessage();
            envelope.ieUserAccountMessage.Present = true;
            envelope.ieUserAccountMessage.Message = message;
            return envelope;
        }

        /// <summary>
        /// Pushes the user's balance to the client, which shows the value divided by -100000.
        /// </summary>
        public static void SendBalance(Link link, User user)
        {
            UserAccountMessage balance = Reply(UserAccountMessage.EMessageType.eGetBalanceResponse);
            balance.ieBalance.Present = true;
            balance.ieBalance.m_i64Balance = (long)(user.Balance * -100000);
            balance.ieBalance.m_sCurrency = user.Currency;
            link.Send(Envelope(balance));
        }

        public static UserAccountMessage Reply(UserAccountMessage.EMessageType type)
        {
            var reply = new UserAccountMessage();
            reply.ieMessageType.Present = true;
            reply.ieMessageType.m_eMessageType = type;
            return reply;
        }
    }

    /// <summary>
    /// The server's end of one portal session.
    /// </summary>
    public class PortalSession
    {
        internal PortalSession(Link link, uint id, ConnectionServerMessage.MessageType.EMessageType type)
        {
            Link = link;
            Id = id;
            Type = type;
        }

        public Link Link { get; }
        public uint Id { get; }
        public ConnectionServerMessage.MessageType.EMessageType Type { get; }

        public void Stop(PortalAnswer answer)
        {
            ConnectionServerMessage reply = Wrap(answer.Payload);
            reply.ieResult.Present = true;
            reply.ieResult.m_bSuccess = answer.Success;
            reply.ieResult.m_sDescription = answer.Description ?? "";
            Send(PortalMessage.MessageType.EMessageType.Stopped, reply, null);
        }

        public void Fail(string description)
        {
            Send(PortalMessage.MessageType.EMessageType.Failed, null, description);
        }

        ConnectionServerMessage Wrap(CMessage payload)
        {
            var message = new ConnectionServerMessage();
            message.ieMessageType.Present = true;
            message.ieMessageType.m_eMessageType = Type;
            if (payload != null)
            {
                message.iePayload.Present = true;
                message.iePayload.Data = payload;
            }
            return message;
        }

        void Send(PortalMessage.MessageType.EMessageType type, ConnectionServerMessage payload, string failure)
        {
            var envelope = new VoipClientAndConnectionServerMessage();
            envelope.iePortalMessage.Present = true;
            PortalMessage portal = envelope.iePortalMessage.Message.Value;
            portal.ieMessageType.Present = true;
            portal.ieMessageType.m_eMessageType = type;
            portal.ieSessionId.Present = true;
            portal.ieSessionId.m_uiId = Id;
            portal.ieSessionId.m_bIdCreatedBySender = false;
            if (payload != null)
            {
                portal.iePayload.Present = true;
                portal.iePayload.Data = payload;
            }
            if (failure != null)
            {
                portal.ieFailDescription.Present = true;
                portal.ieFailDescription.m_sDescription = failure;
            }
            Link.Send(envelope);
        }
    }
}
