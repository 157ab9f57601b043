// Stand-in connection server (Server.cs): the user server's sign-in and the Facebook sign-in check.
using System;
using System.Security.Cryptography;
using System.Text;
using Messages;
using static ConnectionServer.Handlers;

namespace ConnectionServer
{
    /// <summary>
    /// The user server's sign-in: a nonce for each log-on request, the digest checked against it
    /// and the stored password hash, Facebook tokens checked against the data file; on success
    /// the account's details, then its contacts and balance pushed.
    /// </summary>
    static class Logon
    {
        [Request("UserAccount.eLogonRequest")]
        static void Request(Link link, VoipClientAndConnectionServerMessage request)
        {
            link.Nonce = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8));
            link.Tick = (ulong)Environment.TickCount64;
            UserAccountMessage reply = Reply(UserAccountMessage.EMessageType.eLogonRequestReply);
            reply.ieUserResponse.Present = true;
            reply.ieUserResponse.m_eResponse = UserAccountMessage.UserResponse.EResponse.eAllowed;
            reply.iePasswordNonce.Present = true;
            reply.iePasswordNonce.m_cNonceValue = link.Nonce;
            reply.iePasswordNonce.m_uc64TimerTick = link.Tick;
            link.Send(Envelope(reply));
        }

        [Request("UserAccount.eLogonResponse")]
        static void Response(Link link, VoipClientAndConnectionServerMessage request)
        {
            UserAccountMessage logon = request.ieUserAccountMessage.Message.Value;
            User user = link.Server.Data.User(logon.ieUserInfo.m_cUserName.Value);
            // The nonce is good for one answer.
            bool nonceIssued = link.Nonce != null && logon.iePasswordNonce.m_cNonceValue.Value == link.Nonce && logon.iePasswordNonce.m_uc64TimerTick.Value == link.Tick;
            bool allowed = user != null && nonceIssued && logon.ieUserInfo.m_cPassword.Value == Digest(user, link.Nonce, link.Tick);
            link.Nonce = null;
            if (allowed)
            {
                SignIn(link, user, Reply(UserAccountMessage.EMessageType.eLogonResponseReply));
                return;
            }
            UserAccountMessage reply = Reply(UserAccountMessage.EMessageType.eLogonResponseReply);
            reply.ieUserResponse.Present = true;
            reply.ieUserResponse.m_eResponse = UserAccountMessage.UserResponse.EResponse.eNotAllowed;
            VoipClientAndConnectionServerMessage envelope = Envelope(reply);
            Refuse(envelope, "Sign-in refused", "Wrong user name or password", "Check the user name and password and sign in again.");
            link.Send(envelope);
        }

        [Request("UserAccount.eFacebookLogonRequest")]
        static void Facebook(Link link, VoipClientAndConnectionServerMessage request)
        {
            UserAccountMessage.FacebookAccessProperties access = request.ieUserAccountMessage.Message.Value.ieFacebookAccessProperties;
            FacebookToken token = link.Server.Data.Facebook.Find(t => t.Token == access.m_sAccessToken.Value && t.UserId == access.m_sUserId.Value);
            UserAccountMessage reply = Reply(UserAccountMessage.EMessageType.eFacebookLogonRequest);
            reply.ieResult.Present = true;
            reply.ieResult.m_bSuccess = token != null;
            if (token != null)
            {
                SignIn(link, link.Server.Data.User(token.User), reply);
                return;
            }
            reply.ieResult.m_sError = "Facebook sign-in not accepted";
            VoipClientAndConnectionServerMessage envelope = Envelope(reply);
            Refuse(envelope, "Facebook sign-in refused", "The Facebook sign-in was not accepted", "Sign in to Facebook again, or with your user name and password.");
            link.Send(envelope);
        }

        /// <summary>
        /// md5(md5("user:passwordhash") ':' md5(nonce ':' tick)), the user name in lower case and
        /// the tick as the client's 8 bytes.
        /// </summary>
        static string Digest(User user, string nonce, ulong tick)
        {
            byte[] h1 = MD5.HashData(Encoding.ASCII.GetBytes(user.Name.ToLower() + ":" + user.PasswordHash));
            byte[] h2h3 = MD5.HashData([.. Encoding.UTF8.GetBytes(nonce), (byte)':', .. BitConverter.GetBytes(tick)]);
            return Convert.ToHexStringLower(MD5.HashData([.. h1, (byte)':', .. h2h3]));
        }

        static void SignIn(Link link, User user, UserAccountMessage reply)
        {
            link.User = user;
            reply.ieUserResponse.Present = true;
            reply.ieUserResponse.m_eResponse = UserAccountMessage.UserResponse.EResponse.eAllowed;
            reply.ieUserName.Present = true;
            reply.ieUserName.m_sUserName = user.Name;
            reply.ieDisplayName.Present = true;
            reply.ieDisplayName.m_sDisplayName = user.DisplayName;
            reply.ieWxxInfo.Present = true;
            reply.ieWxxInfo.m_iWxxProductNr = user.WxxProduct;
            foreach (PhoneNumber number in user.PhoneNumbers)
                reply.iePhoneNrInfo.Add(new UserAccountMessage.PhoneNrInfo { Present = true, m_sPhoneNr = number.Number, m_bVerified = number.Verified, m_ePhoneNrType = number.Type });
            reply.ieVoipInNr.Present = true;
            reply.ieVoipInNr.m_sPhoneNr = user.VoipIn;
            reply.ieCountry.Present = true;
            reply.ieCountry.m_iCountry = user.Country;
            reply.ieOptions.Present = true;
            reply.ieOptions.m_bVoipCall = user.Options.VoipCall;
            reply.ieOptions.m_bLocalAccess = user.Options.LocalAccess;
            reply.ieOptions.m_bPhone2Phone = user.Options.Phone2Phone;
            reply.ieOptions.m_bSMS = user.Options.Sms;
            reply.ieOptions.m_bCallerID = user.Options.CallerId;
            reply.iePublicAddress.Present = true;
            reply.iePublicAddress.m_cPublicAddress = link.RemoteAddress;
            link.Send(Envelope(reply));

            UserAccountMessage contacts = Reply(UserAccountMessage.EMessageType.eVoipClientContacts);
            foreach (PhoneNumber contact in user.Contacts)
                contacts.ieaVoipClientContact.Add(new UserAccountMessage.VoipClientContact { Present = true, m_sName = contact.Name, m_sPhoneNr = contact.Number, m_ePhoneNrType = contact.Type });
            link.Send(Envelope(contacts));
            SendBalance(link, user);
            // The client takes this as the end of the contacts.
            link.Send(Envelope(Reply(UserAccountMessage.EMessageType.eGetLabelsResponse)));
        }
    }
}
