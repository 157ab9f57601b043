// Stand-in connection server (Server.cs): the call control server and its tariffs.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Cynotor.Ng.Codecs;
using Messages;
using EEndCause = Messages.SimpleCallControlMessage.EndCause.EEndCause;
using EType = Messages.SimpleCallControlMessage.MessageType.EMessageType;

namespace ConnectionServer
{
    /// <summary>
    /// What a destination costs: numbers starting with Prefix cost Setup once and PerMinute a
    /// minute, by the second.
    /// </summary>
    public class Tariff
    {
        public string Prefix { get; set; }
        public decimal Setup { get; set; }
        public decimal PerMinute { get; set; }
    }

    /// <summary>
    /// A call as call control keeps it; Timer answers it, then ends it when the balance runs out.
    /// </summary>
    public class Call
    {
        public uint Reference;
        public User User;
        public Tariff Tariff;
        public DateTime? Connected;
        public Timer Timer;
    }

    /// <summary>
    /// Call control and the media gateway: a start request with a reachable number, a signed-in
    /// user with the balance for the setup and a minute, and a G.711 offer is answered with
    /// alerting, the codec picked and the server's RTP echo as the media address (RTCP on its own
    /// echo), and connected after AnswerDelay, with the charges; else it ends with the cause. DTMF
    /// is recorded. An end from the client ends the call; a connected call is charged to the
    /// balance by the second and invoiced, and ended by the server when the balance is used up.
    /// </summary>
    static class CallControl
    {
        static readonly TimeSpan AnswerDelay = TimeSpan.FromMilliseconds(500);
        static readonly ECodec[] Codecs = { ECodec.G711A, ECodec.G711U };
        static int _lastReference;

        [Request("CallControl.StartRequest")]
        static void Start(Link link, VoipClientAndConnectionServerMessage request)
        {
            CallControlMessage control = request.ieCallControlMessage.Message.Value;
            string number = control.ieSimpleCallControlMessage.Message.Value.ieBNumber.m_sNumber.Value ?? "";
            var call = new Call { Reference = (uint)Interlocked.Increment(ref _lastReference), User = link.User };
            call.Tariff = link.Server.Data.Tariffs.Where(t => number.StartsWith(t.Prefix)).MaxBy(t => t.Prefix.Length);
            AdditionalCallControlVoipBearerMessage.PayLoadInfo codec = control.ieAdditionalCallControlVoipBearerMessage.Message.Value.iePayLoadInfo.FirstOrDefault(p => Codecs.Contains(p.m_eCodec.Value));
            link.Server.Record($"Call {call.Reference} {number}");
            if (call.User == null || codec == null)
                Refuse(link, call, EEndCause.Unknown, null);
            else if (call.Tariff == null)
                Refuse(link, call, EEndCause.SCCPError, AdditionalCynotorVoipSignalingMessage.EndCause.EEndCause.InvalidNumber);
            else if (call.User.Balance < call.Tariff.Setup + call.Tariff.PerMinute)
                Refuse(link, call, EEndCause.SCCPError, AdditionalCynotorVoipSignalingMessage.EndCause.EEndCause.InsufficientBalance);
            else
            {
                VoipClientAndConnectionServerMessage alerting = Envelope(call, EType.AlertingNotification);
                CallControlMessage reply = alerting.ieCallControlMessage.Message.Value;
                reply.ieAdditionalCallControlVoipBearerMessage.Present = true;
                AdditionalCallControlVoipBearerMessage bearer = reply.ieAdditionalCallControlVoipBearerMessage.Message.Value;
                bearer.iePayLoadInfo.Add(codec);
                bearer.ieMediaAddress.Present = true;
                bearer.ieMediaAddress.m_cIPAddress = IPAddress.Loopback;
                bearer.ieMediaAddress.m_uiPort = (uint)link.Server.Rtp.Port;
                bearer.ieRtcp.Present = true;
                bearer.ieRtcp.m_bEnabled = true;
                bearer.ieRtcp.m_ieEndPoint.Present = true;
                bearer.ieRtcp.m_ieEndPoint.m_cIpAddress = IPAddress.Loopback;
                bearer.ieRtcp.m_ieEndPoint.m_uiPort = (uint)link.Server.Rtcp.Port;
                link.Calls.Add(call);
                call.Timer = new Timer(_ => Tick(link, call), null, AnswerDelay, Timeout.InfiniteTimeSpan);
                link.Send(alerting);
            }
        }

        [Request("CallControl.DtmfNotification")]
        static void Dtmf(Link link, VoipClientAndConnectionServerMessage request)
        {
            AdditionalCynotorVoipSignalingMessage signalling = request.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Message.Value;
            if (Find(link, signalling) is Call call)
                link.Server.Record($"Dtmf {call.Reference} {signalling.ieDtmf.m_sDtmf.Value}");
        }

        [Request("CallControl.EndNotification")]
        static void EndByClient(Link link, VoipClientAndConnectionServerMessage request)
        {
            if (Find(link, request.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Message.Value) is Call call)
                Finish(link, call, null);
        }

        /// <summary>
        /// The call of the reference the client gives, else its only call.
        /// </summary>
        static Call Find(Link link, AdditionalCynotorVoipSignalingMessage signalling)
        {
            return signalling.ieReference.Present ? link.Calls.Find(c => c.Reference == signalling.ieReference.m_uiReference.Value) : link.Calls.Count == 1 ? link.Calls[0] : null;
        }

        /// <summary>
        /// The far end answers an alerting call; a connected call's balance is used up.
        /// </summary>
        static void Tick(Link link, Call call)
        {
            lock (cynotor.ng.synchronization)
            {
                if (!link.Calls.Contains(call))
                    return;
                if (call.Connected.HasValue)
                {
                    Finish(link, call, EEndCause.TrafficTooLong);
                    return;
                }
                call.Connected = DateTime.UtcNow;
                link.Send(Envelope(call, EType.ConnectNotification));
                VoipClientAndConnectionServerMessage update = Envelope(call, null);
                AdditionalCynotorVoipSignalingMessage charges = update.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Message.Value;
                charges.ieMessageType.Present = true;
                charges.ieMessageType.m_eMessageType = AdditionalCynotorVoipSignalingMessage.MessageType.EMessageType.UpdateNotification;
                charges.ieChargeInfo.Present = true;
                charges.ieChargeInfo.m_i64SetupCharge = Millionths(call.Tariff.Setup);
                charges.ieChargeInfo.m_i64Tariff = Millionths(call.Tariff.PerMinute);
                charges.ieCurrencyDetails.Present = true;
                charges.ieCurrencyDetails.m_sCurrency = call.User.Currency;
                // Rate 1, in hundred-thousandths.
                charges.ieCurrencyDetails.m_i64CurrencyConversion = 100000;
                link.Send(update);
                decimal seconds = (call.User.Balance - call.Tariff.Setup) / call.Tariff.PerMinute * 60;
                call.Timer.Change(TimeSpan.FromSeconds((double)seconds), Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Ends a call that was alerting or connected: by the client (cause null) or by the server
        /// with the cause. A connected call is charged and invoiced; the new balance is sent.
        /// </summary>
        static void Finish(Link link, Call call, EEndCause? cause)
        {
            if (!link.Calls.Remove(call))
                return;
            call.Timer.Dispose();
            VoipClientAndConnectionServerMessage end = Envelope(call, cause.HasValue ? EType.EndNotification : null);
            if (cause.HasValue)
            {
                end.ieCallControlMessage.Message.Value.ieSimpleCallControlMessage.Message.Value.ieEndCause.Present = true;
                end.ieCallControlMessage.Message.Value.ieSimpleCallControlMessage.Message.Value.ieEndCause.m_eEndCause = cause.Value;
            }
            if (call.Connected is not DateTime connected)
            {
                link.Server.Record($"CallEnded {call.Reference}");
                if (cause.HasValue)
                    link.Send(end);
                return;
            }
            uint duration = (uint)Math.Ceiling((DateTime.UtcNow - connected).TotalSeconds);
            decimal charge = Math.Min(call.User.Balance, Math.Round(call.Tariff.Setup + call.Tariff.PerMinute * duration / 60, 6));
            call.User.Balance -= charge;
            AdditionalCynotorVoipSignalingMessage invoice = end.ieCallControlMessage.Message.Value.ieAdditionalCynotorVoipSignalingMessage.Message.Value;
            invoice.ieMessageType.Present = true;
            invoice.ieMessageType.m_eMessageType = AdditionalCynotorVoipSignalingMessage.MessageType.EMessageType.InvoiceNotification;
            invoice.ieTotalChargeForCall.Present = true;
            invoice.ieTotalChargeForCall.m_uiCallDuration = duration;
            invoice.ieTotalChargeForCall.m_i64Charge = Millionths(charge);
            link.Server.Record($"CallEnded {call.Reference} duration={duration} charge={charge}");
            link.Send(end);
            Handlers.SendBalance(link, call.User);
        }

        /// <summary>
        /// A call control message of the call: the signalling message with the call's reference
        /// (the server's), and the simple message of the type, if any.
        /// </summary>
        static VoipClientAndConnectionServerMessage Envelope(Call call, EType? type)
        {
            var envelope = new VoipClientAndConnectionServerMessage();
            envelope.ieCallControlMessage.Present = true;
            CallControlMessage control = envelope.ieCallControlMessage.Message.Value;
            control.ieAdditionalCynotorVoipSignalingMessage.Present = true;
            AdditionalCynotorVoipSignalingMessage signalling = control.ieAdditionalCynotorVoipSignalingMessage.Message.Value;
            signalling.ieReference.Present = true;
            signalling.ieReference.m_bReferenceOwner = false;
            signalling.ieReference.m_uiReference = call.Reference;
            if (type.HasValue)
            {
                control.ieSimpleCallControlMessage.Present = true;
                control.ieSimpleCallControlMessage.Message.Value.ieMessageType.Present = true;
                control.ieSimpleCallControlMessage.Message.Value.ieMessageType.m_eMessageType = type.Value;
            }
            return envelope;
        }

        /// <summary>
        /// Ends a call at its start: the simple end cause, and the signalling end cause when the
        /// simple one is SCCPError.
        /// </summary>
        static void Refuse(Link link, Call call, EEndCause cause, AdditionalCynotorVoipSignalingMessage.EndCause.EEndCause? reason)
        {
            VoipClientAndConnectionServerMessage end = Envelope(call, EType.EndNotification);
            CallControlMessage control = end.ieCallControlMessage.Message.Value;
            control.ieSimpleCallControlMessage.Message.Value.ieEndCause.Present = true;
            control.ieSimpleCallControlMessage.Message.Value.ieEndCause.m_eEndCause = cause;
            if (reason.HasValue)
            {
                control.ieAdditionalCynotorVoipSignalingMessage.Message.Value.ieEndCause.Present = true;
                control.ieAdditionalCynotorVoipSignalingMessage.Message.Value.ieEndCause.m_eValue = reason.Value;
            }
            link.Server.Record($"CallRefused {call.Reference} {reason?.ToString() ?? cause.ToString()}");
            link.Send(end);
        }

        static long Millionths(decimal amount)
        {
            return (long)(amount * 1000000);
        }
    }
}
