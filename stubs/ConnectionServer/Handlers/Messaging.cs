// Stand-in connection server (Server.cs): the SMS server and the phone-to-phone (callback) server.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Cynotor.Ng.Misc;
using Messages;
using static ConnectionServer.Handlers;
using EEndCause = Messages.Phone2PhoneMessage.EndCause.EEndCause;
using ESmsResult = Messages.SmsMessage.Result.ESmsResult;
using P2PType = Messages.Phone2PhoneMessage.MessageType.EMessageType;

namespace ConnectionServer
{
    /// <summary>
    /// The SMS server and the phone-to-phone (callback) server, charging the user's balance:
    /// within the user's country an SMS costs 0.09 per 160 characters and a call leg 0.01 to set
    /// up and 0.05 a minute; abroad 0.15, 0.02 and 0.20. A number the number plan can't place has
    /// no route. The new balance is pushed after each charge.
    /// </summary>
    static class Messaging
    {
        /// <summary>
        /// The callback running on a link.
        /// </summary>
        class Call
        {
            public uint Id;
            public User User;
            public decimal Setup, PerMinute;
            public DateTime Connected;
            public Timer Release;
        }

        static readonly ConditionalWeakTable<Link, Call> Calls = new ConditionalWeakTable<Link, Call>();

        /// <summary>
        /// A call leg's setup charge and tariff a minute and an SMS's price to the number, or null
        /// without a route.
        /// </summary>
        static (decimal Setup, decimal PerMinute, decimal Sms)? Tariff(User user, string number)
        {
            NumberPlan.ECountry country = LocalAccess.CountryOf(number, user.Country);
            if (country == NumberPlan.ECountry.cUnknown)
                return null;
            return country == (NumberPlan.ECountry)user.Country ? (0.01m, 0.05m, 0.09m) : (0.02m, 0.20m, 0.15m);
        }

        [Request("Sms.REQUEST")]
        static void Sms(Link link, VoipClientAndConnectionServerMessage request)
        {
            SmsMessage sms = request.ieSmsMessage.Message.Value;
            User user = link.User;
            string text = sms.ieText.m_sText.Value;
            var tariff = user == null ? null : Tariff(user, sms.ieBNr.m_sNumber.Value);
            decimal price = (tariff?.Sms ?? 0) * Math.Max(1, (text.Length + 159) / 160);
            ESmsResult result = user == null ? ESmsResult.SUBSCRIPTION_ERROR
                : !user.Options.Sms ? ESmsResult.SMS_SERVICE_TYPE_IS_NOT_ALLOWED_FOR_THIS_LABEL
                : tariff == null ? ESmsResult.NO_ROUTE
                : price > user.Balance ? ESmsResult.BALANCE_TOO_LOW
                : ESmsResult.SUCCESS;
            var reply = new SmsMessage();
            reply.ieMessageType.Present = true;
            reply.ieMessageType.m_eMessageType = SmsMessage.MessageType.EMessageType.RESULT;
            reply.ieGuid.Present = true;
            reply.ieGuid.m_sGuid = sms.ieGuid.m_sGuid.Value;
            reply.ieResult.Present = true;
            reply.ieResult.m_eResult = result;
            reply.ieResult.m_sOptionalError = result == ESmsResult.BALANCE_TOO_LOW ? $"The message costs {price} {user.Currency}, the balance is {user.Balance} {user.Currency}" : "";
            var envelope = new VoipClientAndConnectionServerMessage();
            envelope.ieSmsMessage.Present = true;
            envelope.ieSmsMessage.Message = reply;
            link.Send(envelope);
            if (result == ESmsResult.SUCCESS)
                Charge(link, user, price);
        }

        /// <summary>
        /// Both legs are set up at once: confirmed with their charges, then each party rings and
        /// answers. The call is released when the balance runs out, and refused when it doesn't
        /// cover the setup or a number has no route.
        /// </summary>
        [Request("Phone2Phone.MESSAGE_TYPE_CONNECT_REQ")]
        static void Connect(Link link, VoipClientAndConnectionServerMessage request)
        {
            Phone2PhoneMessage connect = request.iePhone2PhoneMessage.Message.Value;
            var call = new Call { Id = connect.ieCallId.m_uiId.Value, User = link.User };
            var a = call.User == null ? null : Tariff(call.User, connect.ieANr.m_sNumber.Value);
            var b = call.User == null ? null : Tariff(call.User, connect.ieBNr.m_sNumber.Value);
            EEndCause? refused = call.User == null || !call.User.Options.Phone2Phone ? EEndCause.END_CAUSE_NO_P2P_SERVICE_PROFILE
                : a == null || b == null ? EEndCause.END_CAUSE_DESTINATION_OUT_OF_ORDER
                : a.Value.Setup + b.Value.Setup > call.User.Balance ? EEndCause.END_CAUSE_INSUFFICIENT_CREDIT
                : null;
            if (refused != null)
            {
                Send(link, P2P(P2PType.MESSAGE_TYPE_CALL_RELEASE_IND, call.Id, refused));
                return;
            }
            call.Setup = a.Value.Setup + b.Value.Setup;
            call.PerMinute = a.Value.PerMinute + b.Value.PerMinute;
            Phone2PhoneMessage confirm = P2P(P2PType.MESSAGE_TYPE_CONNECT_CFM, call.Id, null);
            confirm.ieChargeInfoA.Present = true;
            confirm.ieChargeInfoA.m_ui64SetupCharge = (ulong)(a.Value.Setup * 1000000);
            confirm.ieChargeInfoA.m_ui64Tariff = (ulong)(a.Value.PerMinute * 1000000);
            confirm.ieChargeInfoB.Present = true;
            confirm.ieChargeInfoB.m_ui64SetupCharge = (ulong)(b.Value.Setup * 1000000);
            confirm.ieChargeInfoB.m_ui64Tariff = (ulong)(b.Value.PerMinute * 1000000);
            Send(link, confirm);
            foreach (P2PType progress in new[] { P2PType.MESSAGE_TYPE_LOCAL_PARTY_RINGING_NTF, P2PType.MESSAGE_TYPE_LOCAL_PARTY_CONNECT_NTF, P2PType.MESSAGE_TYPE_REMOTE_PARTY_CONNECT_NTF, P2PType.MESSAGE_TYPE_REMOTE_PARTY_RINGING_NTF, P2PType.MESSAGE_TYPE_REMOTE_PARTY_CONNECT_IND })
                Send(link, P2P(progress, call.Id, null));
            call.Connected = DateTime.UtcNow;
            Calls.AddOrUpdate(link, call);
            TimeSpan left = TimeSpan.FromMinutes((double)((call.User.Balance - call.Setup) / call.PerMinute));
            call.Release = new Timer(_ => { lock (cynotor.ng.synchronization) End(link, call, EEndCause.END_CAUSE_INSUFFICIENT_CREDIT); }, null, left, Timeout.InfiniteTimeSpan);
        }

        [Request("Phone2Phone.MESSAGE_TYPE_CALL_RELEASE_REQ")]
        static void Release(Link link, VoipClientAndConnectionServerMessage request)
        {
            if (Calls.TryGetValue(link, out Call call))
                End(link, call, null);
        }

        /// <summary>
        /// Ends the call once, charging its setup and the minutes since it connected; a release
        /// from this side is indicated to the client with its cause.
        /// </summary>
        static void End(Link link, Call call, EEndCause? cause)
        {
            if (!Calls.TryGetValue(link, out Call running) || running != call)
                return;
            Calls.Remove(link);
            call.Release.Dispose();
            if (cause != null)
                Send(link, P2P(P2PType.MESSAGE_TYPE_CALL_RELEASE_IND, call.Id, cause));
            Charge(link, call.User, Math.Min(call.User.Balance, call.Setup + call.PerMinute * (decimal)(DateTime.UtcNow - call.Connected).TotalMinutes));
        }

        static Phone2PhoneMessage P2P(P2PType type, uint id, EEndCause? cause)
        {
            var message = new Phone2PhoneMessage();
            message.ieMessageType.Present = true;
            message.ieMessageType.m_eMessageType = type;
            message.ieCallId.Present = true;
            message.ieCallId.m_uiId = id;
            if (cause != null)
            {
                message.ieEndCause.Present = true;
                message.ieEndCause.m_eEndCause = cause.Value;
            }
            return message;
        }

        static void Send(Link link, Phone2PhoneMessage message)
        {
            var envelope = new VoipClientAndConnectionServerMessage();
            envelope.iePhone2PhoneMessage.Present = true;
            envelope.iePhone2PhoneMessage.Message = message;
            link.Send(envelope);
        }

        /// <summary>
        /// Takes the amount off the user's balance and pushes the new balance.
        /// </summary>
        static void Charge(Link link, User user, decimal amount)
        {
            user.Balance -= Math.Round(amount, 5);
            link.Server.Record($"Charged {user.Name} {Math.Round(amount, 5)} {user.Currency}, balance {user.Balance}");
            SendBalance(link, user);
        }
    }
}
