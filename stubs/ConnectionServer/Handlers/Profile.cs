// Stand-in connection server (Server.cs): the user server's profile requests and the verification
// server.
using System.Linq;
using System.Security.Cryptography;
using Cynotor.Ng.Misc;
using Messages;
using static ConnectionServer.Handlers;
using EResult = Messages.VerificationServerMessage.Result.EVerificationResult;

namespace ConnectionServer
{
    /// <summary>
    /// The user server's profile requests and the verification server: the numbers a user owns,
    /// and their verification by a code that the stand-in "calls" or "texts" to the number by
    /// recording it ("Call +31...: code 123456", see Server.Received). Asked directly
    /// (UserAccount.*) or through a portal session (Portal.UserServerMessage).
    /// </summary>
    static class Profile
    {
        /// <summary>
        /// The numbers replace the user's; a number kept keeps its verified flag. A number the
        /// number plan can't place is refused.
        /// </summary>
        [Request("UserAccount.SetPhoneNrsRequest")]
        static void SetPhoneNumbers(Link link, VoipClientAndConnectionServerMessage request)
        {
            UserAccountMessage.PhoneNr[] numbers = request.ieUserAccountMessage.Message.Value.iePhoneNrs.Where(n => n.m_sPhoneNr.Value != "").ToArray();
            bool stored = link.User != null && numbers.All(n => LocalAccess.CountryOf(n.m_sPhoneNr.Value, link.User.Country) != NumberPlan.ECountry.cUnknown);
            if (stored)
                link.User.PhoneNumbers = numbers.Select(n => new PhoneNumber { Number = n.m_sPhoneNr.Value, Type = n.m_ePhoneNrType.Value, Verified = Owned(link.User, n.m_sPhoneNr.Value)?.Verified == true }).ToList();
            UserAccountMessage reply = Result(UserAccountMessage.EMessageType.SetPhoneNrsRequest, stored, UserAccountMessage.EError.NumberNonexistant);
            if (stored)
                foreach (PhoneNumber number in link.User.PhoneNumbers)
                    reply.iePhoneNrInfo.Add(new UserAccountMessage.PhoneNrInfo { Present = true, m_sPhoneNr = number.Number, m_bVerified = number.Verified, m_ePhoneNrType = number.Type });
            link.Send(Envelope(reply));
        }

        /// <summary>
        /// For one of the user's numbers: progress, the call with a new code, then the result.
        /// </summary>
        [Request("UserAccount.VerifyOtherByCallRequest")]
        static void RequestCode(Link link, VoipClientAndConnectionServerMessage request)
        {
            string number = request.ieUserAccountMessage.Message.Value.iePhoneNrs[0].m_sPhoneNr.Value;
            bool owned = Owned(link.User, number) != null;
            if (owned)
            {
                link.Send(Envelope(Result(UserAccountMessage.EMessageType.RequestCodeProgress, true, default)));
                NewCode(link, link.User, number, "Call");
            }
            link.Send(Envelope(Result(UserAccountMessage.EMessageType.ClientPhoneNrVerificationResult, owned, UserAccountMessage.EError.NumberNonexistant)));
        }

        [Request("UserAccount.VerifyOtherByCodeRequest")]
        static void VerifyCode(Link link, VoipClientAndConnectionServerMessage request)
        {
            UserAccountMessage verify = request.ieUserAccountMessage.Message.Value;
            bool verified = Verify(link.User, verify.iePhoneNrs[0].m_sPhoneNr.Value, verify.ieVerificationCode.m_sVerificationCode.Value);
            link.Send(Envelope(Result(UserAccountMessage.EMessageType.ClientPhoneNrVerificationResult, verified, UserAccountMessage.EError.InvalidVerificationCode)));
        }

        /// <summary>
        /// The user server's requests: add or delete a number, or a verification server request
        /// in the payload.
        /// </summary>
        [Request("Portal.UserServerMessage")]
        static PortalAnswer UserServer(PortalSession session, ConnectionServerMessage request)
        {
            var message = new UserServerMessage();
            if (!request.iePayload.Present || !message.Decode(request.iePayload.Data))
                return new PortalAnswer(false, "No user server request");
            var reply = new UserServerMessage();
            reply.ieMessageType.Present = true;
            reply.ieMessageType.eMessageType = message.ieMessageType.eMessageType.Value;
            reply.ieResult.Present = true;
            User user = session.Link.Server.Data.User(message.ieUserName.sUserName.Value);
            string number = message.iePhoneNumber.Present ? message.iePhoneNumber.Number.Value : "";
            PhoneNumber owned = Owned(user, number);
            string refused = user == null ? "Unknown user" : null;
            switch (message.ieMessageType.eMessageType.Value)
            {
                case UserServerMessage.EMessageType.AddPhoneNr:
                    if (user != null && LocalAccess.CountryOf(number, user.Country) == NumberPlan.ECountry.cUnknown)
                        refused = "Not a phone number: " + number;
                    if (refused != null)
                        break;
                    if (owned == null)
                        user.PhoneNumbers.Add(owned = new PhoneNumber { Number = number, Type = (UserAccountMessage.VoipClientContact.EPhoneNrType)message.iePhoneNumberType.Type.Value });
                    reply.iePhoneNumber.Present = true;
                    reply.iePhoneNumber.Number = number;
                    reply.ieVerifyType.Present = owned.Verified;
                    break;
                case UserServerMessage.EMessageType.DeletePhoneNr:
                    if (owned == null)
                        refused ??= "Not a number of " + user.Name + ": " + number;
                    else
                        user.PhoneNumbers.Remove(owned);
                    break;
                case UserServerMessage.EMessageType.VerificationServerMessage:
                    var verification = new VerificationServerMessage();
                    if (!message.iePayload.Present || !verification.Decode(message.iePayload.Data))
                        return new PortalAnswer(false, "No verification server request");
                    reply.iePayload.Present = true;
                    reply.iePayload.Data = Verification(session.Link, verification);
                    refused = null;
                    break;
                default:
                    refused = "The user server does not answer " + message.ieMessageType.eMessageType.Value;
                    break;
            }
            reply.ieResult.bSuccess = refused == null;
            reply.ieResult.iResult = refused == null ? 0 : 1;
            reply.ieResult.sDescription = refused ?? "";
            return new PortalAnswer(true, "", reply);
        }

        /// <summary>
        /// The verification server, by the user server's rules: a code by call or SMS (to a mobile
        /// number only) for a number of the user's, checked when it comes back.
        /// </summary>
        static VerificationServerMessage Verification(Link link, VerificationServerMessage request)
        {
            User user = link.Server.Data.User(request.m_ieUserName.m_sUsername.Value);
            string number = request.m_iePhoneNumber.m_sNumber.Value;
            PhoneNumber owned = Owned(user, number);
            EResult result = owned == null ? EResult.InvalidPhoneNumber : EResult.Unknown;
            if (owned != null)
                switch (request.m_ieMessageType.m_eType.Value)
                {
                    case VerificationServerMessage.MessageType.EMessageType.StartNarratorVerify:
                        NewCode(link, user, number, "Call");
                        break;
                    case VerificationServerMessage.MessageType.EMessageType.StartSmsVerify:
                        if (owned.Type == UserAccountMessage.VoipClientContact.EPhoneNrType.Mobile)
                            NewCode(link, user, number, "Sms");
                        else
                            result = EResult.NotMobileNumber;
                        break;
                    case VerificationServerMessage.MessageType.EMessageType.ValidateVerification:
                        if (!Verify(user, number, request.m_ieVerificationCode.m_sCode.Value))
                            result = EResult.IncorrectCode;
                        break;
                }
            var reply = new VerificationServerMessage();
            reply.m_ieMessageType.Present = true;
            reply.m_ieMessageType.m_eType = request.m_ieMessageType.m_eType.Value;
            reply.m_ieResult.Present = true;
            reply.m_ieResult.m_bSuccess = result == EResult.Unknown;
            reply.m_ieResult.m_eResult = result;
            reply.m_ieResult.m_eResultCode = result switch
            {
                EResult.Unknown => VerificationServerMessage.Result.EResultCode.rcSuccess,
                EResult.InvalidPhoneNumber => VerificationServerMessage.Result.EResultCode.rcAccountCliInvalidNumber,
                EResult.NotMobileNumber => VerificationServerMessage.Result.EResultCode.rcSmsNotMobileNumber,
                _ => VerificationServerMessage.Result.EResultCode.rcValidateInvalidCode,
            };
            reply.m_ieResult.m_sDescription = result == EResult.Unknown ? "" : result + ": " + number;
            return reply;
        }

        static PhoneNumber Owned(User user, string number)
        {
            return user?.PhoneNumbers.Find(n => n.Number == number);
        }

        /// <summary>
        /// A new code for the number, delivered by recording it: "Call +31...: code 123456".
        /// </summary>
        static void NewCode(Link link, User user, string number, string how)
        {
            string code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            user.Codes[number] = code;
            link.Server.Record($"{how} {number}: code {code}");
        }

        /// <summary>
        /// The code handed out for one of the user's numbers marks it verified, once.
        /// </summary>
        static bool Verify(User user, string number, string code)
        {
            PhoneNumber owned = Owned(user, number);
            if (owned == null || !user.Codes.TryGetValue(number, out string issued) || issued != code)
                return false;
            user.Codes.Remove(number);
            owned.Verified = true;
            return true;
        }

        static UserAccountMessage Result(UserAccountMessage.EMessageType type, bool success, UserAccountMessage.EError error)
        {
            UserAccountMessage reply = Reply(type);
            reply.ieResult.Present = true;
            reply.ieResult.m_bSuccess = success;
            reply.ieResult.m_eError = error;
            return reply;
        }
    }
}
